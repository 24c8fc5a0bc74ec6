using System;
using System.Collections.Generic;

namespace PointCloudGeoref.Core;

internal static class CrsAliasMap
{
    // No embedded bulk catalog. Official CRS rows are loaded by CrsRegionCatalog
    // from the Data\crs-regions folder beside the add-in. This class only maps
    // common names to their official EPSG id.
    private static readonly IReadOnlyDictionary<string, string> Aliases =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Lambert93"] = "EPSG:2154",
            ["Lambert-93"] = "EPSG:2154",
            ["RGF93.CC42"] = "EPSG:3942",
            ["RGF93.CC43"] = "EPSG:3943",
            ["RGF93.CC44"] = "EPSG:3944",
            ["RGF93.CC45"] = "EPSG:3945",
            ["RGF93.CC46"] = "EPSG:3946",
            ["RGF93.CC47"] = "EPSG:3947",
            ["RGF93.CC48"] = "EPSG:3948",
            ["RGF93.CC49"] = "EPSG:3949",
            ["RGF93.CC50"] = "EPSG:3950",
        };

    /// <summary>
    /// Lookup ignores case and surrounding whitespace, so " lambert93 " resolves to EPSG:2154.
    /// Null, blank or unknown names return false with an empty code.
    /// </summary>
    public static bool TryGetEpsg(string? name, out string epsgCode)
    {
        if (!string.IsNullOrWhiteSpace(name) &&
            Aliases.TryGetValue(name.Trim(), out string? epsg) &&
            !string.IsNullOrWhiteSpace(epsg))
        {
            epsgCode = epsg;
            return true;
        }

        epsgCode = string.Empty;
        return false;
    }
}
