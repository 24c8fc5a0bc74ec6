/*
 * Immutable records for values read from a point cloud project file. XYZValue prints coordinates
 * in the same G17 invariant-culture form as the logger.
 */
using System.Globalization;

namespace PointCloudGeoref.Core
{
    internal readonly record struct XYZValue(double X, double Y, double Z)
    {
        /// <summary>
        /// G17 keeps enough digits to round-trip a double, and invariant culture keeps '.' as the
        /// decimal separator under any locale.
        /// </summary>
        public override string ToString()
            => $"({X.ToString("G17", CultureInfo.InvariantCulture)}, {Y.ToString("G17", CultureInfo.InvariantCulture)}, {Z.ToString("G17", CultureInfo.InvariantCulture)})";
    }

    internal sealed record RcpMetadata(
        string FilePath,
        string CoordinateSystem,
        string OriginalCoordinateSystem,
        XYZValue RegistrationOrigin,
        string RegistrationSource,
        bool HasRealWorldRegistration,
        string GeoReferenceOrigin,
        string GlobalTransformation,
        string UnitType,
        string RegistrationFlags,
        int ScanNodeCount,
        string StructureSummary);
}
