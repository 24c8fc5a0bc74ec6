// Stand-in for Autodesk Revit's API (RevitAPI.dll): the model's site and shared coordinates,
// with only the members PointCloudGeoref calls.
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB;

public class SiteLocation
{
    private readonly Document document;

    internal SiteLocation(Document document) => this.document = document;

    public string GeoCoordinateSystemId { get; private set; } = string.Empty;

    /// <summary>Radians; the stand-in keeps the site at 0, 0.</summary>
    public double Latitude { get; }
    public double Longitude { get; }

    /// <summary>Accepts an EPSG code, "EPSG:2154" or "2154"; the stand-in knows no other kind of system.</summary>
    public void SetGeoCoordinateSystem(string coordSystem)
    {
        Match match = Regex.Match(coordSystem ?? string.Empty, @"^\s*(?:EPSG:)?(\d+)\s*$", RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            throw new ArgumentException($"The coordinate system is not valid: '{coordSystem}'.", nameof(coordSystem));
        }

        string previous = GeoCoordinateSystemId;
        document.Modify(() => GeoCoordinateSystemId = previous);
        GeoCoordinateSystemId = "EPSG:" + match.Groups[1].Value;
    }
}

public class ProjectPosition
{
    public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
    {
        EastWest = eastWest;
        NorthSouth = northSouth;
        Elevation = elevation;
        Angle = angle;
    }

    public double EastWest { get; }
    public double NorthSouth { get; }
    public double Elevation { get; }
    public double Angle { get; }
}

public class ProjectLocation
{
    private readonly Document document;
    private ProjectPosition origin = new(0, 0, 0, 0);

    internal ProjectLocation(Document document) => this.document = document;

    /// <summary>
    /// This stub throws for any point except the internal origin, while Revit's GetProjectPosition
    /// gives the shared position of any point.
    /// </summary>
    public ProjectPosition GetProjectPosition(XYZ point) => IsOrigin(point) ? origin : throw NotOrigin();

    public void SetProjectPosition(XYZ point, ProjectPosition position)
    {
        if (!IsOrigin(point))
        {
            throw NotOrigin();
        }

        ProjectPosition previous = origin;
        document.Modify(() => origin = previous);
        origin = position;
    }

    private static bool IsOrigin(XYZ point) => point.GetLength() == 0;

    private static NotSupportedException NotOrigin() => new("The stand-in keeps the shared position of the internal origin only.");
}
