// Stand-in for Autodesk Revit's API (RevitAPI.dll): only the members PointCloudGeoref calls.
// Lengths are in feet, as in Revit.
namespace Autodesk.Revit.DB;

/// <summary>
/// Holds points in feet and a translation-only transform; its basis is fixed, unlike Revit's
/// Transform.
/// </summary>
public class XYZ
{
    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static XYZ Zero { get; } = new(0, 0, 0);
    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public static XYZ operator -(XYZ left, XYZ right) => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
    public static XYZ operator *(XYZ value, double factor) => new(value.X * factor, value.Y * factor, value.Z * factor);
}

public class Transform
{
    private Transform(XYZ origin) => Origin = origin;

    public static Transform CreateTranslation(XYZ vector) => new(vector);
    public XYZ Origin { get; }
    public XYZ BasisX { get; } = new(1, 0, 0);
    public XYZ BasisY { get; } = new(0, 1, 0);
    public XYZ BasisZ { get; } = new(0, 0, 1);
}
