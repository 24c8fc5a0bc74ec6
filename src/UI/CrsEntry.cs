/*
 * Holds one coordinate reference system record: display name, EPSG code, region, optional easting
 * and northing bounds, and its position in the source list.
 */
using System;
using System.Windows;

namespace PointCloudGeoref.UI;

internal sealed class CrsEntry
{
    public string Name { get; set; } = string.Empty;
    public string EpsgCode { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
    public double? MinEasting { get; set; }
    public double? MaxEasting { get; set; }
    public double? MinNorthing { get; set; }
    public double? MaxNorthing { get; set; }
    /// <summary>
    /// The "~" prefix sorts Custom after letter-named regions under ordinal comparison, for example
    /// "Europe" before "~Custom".
    /// </summary>
    public string RegionSortOrder => string.Equals(Region, "Custom", StringComparison.OrdinalIgnoreCase) ? "~Custom" : Region;
    public int SourceOrder { get; set; }
}
