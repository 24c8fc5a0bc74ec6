using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using PointCloudGeoref.UI;

namespace PointCloudGeoref.Core;

// One line of the on-disk manifest: the region name, the JSON file that
// holds its CRS entries and the number of entries in that file.
internal sealed record CrsRegionManifestEntry(string Region, string File, int Count);

/// <summary>
/// Loads the CRS catalog from the snapshot JSON files under
/// Data\crs-regions: a manifest plus one file per region.
/// </summary>
internal static class CrsRegionCatalog
{
    // Case-insensitive property names on read, so the JSON property names
    // map directly onto the record properties without a custom converter.
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    // Per-region cache keyed by the region's file name.
    private static readonly Dictionary<string, List<CrsEntry>> RegionCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Stays null until a manifest is read with at least one region. A failed read caches nothing,
    /// so the next call reads the file again.
    /// </summary>
    private static List<CrsRegionManifestEntry>? manifestCache;

    /// <summary>
    /// Resolved from the executing assembly's file location, not the working directory, so the data
    /// folder must sit beside the add-in DLL.
    /// </summary>
    private static string DataDir =>
        Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
            "Data",
            "crs-regions");

    /// <summary>
    /// Reads the manifest listing every region's name and file.
    /// Lazy-loaded and cached after the first successful read.
    /// </summary>
    public static IReadOnlyList<CrsRegionManifestEntry> LoadManifest()
    {
        if (manifestCache != null)
            return manifestCache;

        string path = Path.Combine(DataDir, "manifest.json");
        // A missing manifest throws instead of returning an empty list, so callers never receive
        // an empty region list.
        if (!File.Exists(path))
            throw new InvalidOperationException($"CRS region manifest not found: {path}");

        string json = File.ReadAllText(path);
        List<CrsRegionManifestEntry>? loaded =
            JsonSerializer.Deserialize<List<CrsRegionManifestEntry>>(json, SerializerOptions);

        // An empty JSON array or a literal null also throws. Only a non-empty list is cached.
        if (loaded == null || loaded.Count == 0)
            throw new InvalidOperationException("The CRS region manifest loaded but contained no regions.");

        manifestCache = loaded;
        return manifestCache;
    }

    /// <summary>
    /// Loads one set of entries by manifest line.
    /// Cached after first access.
    /// </summary>
    public static IReadOnlyList<CrsEntry> LoadRegion(CrsRegionManifestEntry region)
    {
        // Keyed by file name, so manifest lines that point at the same file share one cached list.
        if (RegionCache.TryGetValue(region.File, out List<CrsEntry>? cached))
            return cached;

        string path = Path.Combine(DataDir, region.File);
        // A missing file throws here and nothing is cached. A JSON null throws below, but "[]" is
        // cached as an empty list.
        string json = File.ReadAllText(path);
        List<CrsEntry>? loaded =
            JsonSerializer.Deserialize<List<CrsEntry>>(json, SerializerOptions)
            ?? throw new InvalidOperationException(
                $"CRS region file loaded but contained no entries: {path}");

        // Rows without a region name are shown under "Unspecified".
        foreach (CrsEntry entry in loaded)
        {
            // Entries are changed in place before caching, so every later caller sees the
            // substituted region name.
            entry.Region = string.IsNullOrWhiteSpace(entry.Region) ? "Unspecified" : entry.Region;
        }

        RegionCache[region.File] = loaded;
        return loaded;
    }
}
