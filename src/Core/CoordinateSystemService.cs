/*
 * Thin helpers over Revit's SiteLocation: one sets the geographic coordinate system by code, the
 * other describes the site for the log.
 */
using Autodesk.Revit.DB;

namespace PointCloudGeoref.Core;

internal static class CoordinateSystemService
{
    // The caller holds the transaction.
    public static void SetGeoCoordinateSystem(Document document, string code)
        => document.SiteLocation.SetGeoCoordinateSystem(code);

    /// <summary>
    /// Latitude and longitude are held in radians, and × 180/π gives degrees; for example, 0.8 rad
    /// is about 45.84 deg.
    /// </summary>
    public static string DescribeSiteLocation(SiteLocation siteLocation)
    {
        string system = string.IsNullOrWhiteSpace(siteLocation.GeoCoordinateSystemId) ? "none" : siteLocation.GeoCoordinateSystemId;
        return $"GeoCoordinateSystemId={system}; " +
            $"latitude={GeorefLogger.FormatScalar(siteLocation.Latitude * 180 / Math.PI)} deg; " +
            $"longitude={GeorefLogger.FormatScalar(siteLocation.Longitude * 180 / Math.PI)} deg";
    }
}
