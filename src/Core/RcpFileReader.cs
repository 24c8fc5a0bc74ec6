/*
 * Opens a ReCap project file and turns its XML metadata into an RcpMetadata record. Read loads the
 * XML first, either from the first entry ending in .xml inside a zip archive (.rcp/.rcs) or from
 * the file parsed as plain XML. It then queries descendants by element name for coordinate-system
 * strings, candidate origin points and attribute summaries. The effective origin is the first
 * non-zero point among three candidates taken in a fixed priority order. GetXmlEntryName opens the
 * archive a second time only to report which entry was read.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace PointCloudGeoref.Core;

/// <summary>
/// Reads local ReCap metadata without loading or validating the point cloud data chunks.
/// </summary>
internal static class RcpFileReader
{
    public static RcpMetadata Read(string filePath)
    {
        // Checked before any parsing, so a missing link gets its own error rather than a parse
        // failure.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("The linked ReCap project file was not found.", filePath);
        }

        XDocument document = LoadMetadataDocument(filePath);
        XElement root = document.Root ?? throw new InvalidDataException("The ReCap metadata XML has no root element.");
        // Both this and LoadMetadataDocument pick the first entry ending in .xml, so they name the
        // same entry unless the file changes between the two opens.
        string xmlEntry = GetXmlEntryName(filePath, document);
        string coordinateSystem = Value(root.Descendants("CoordinateSystem").FirstOrDefault());
        // Takes the first non-blank originalCS attribute across all ScanImportAdvancedSettings
        // elements; if none has one, the result is an empty string.
        string originalCs = root.Descendants("ScanImportAdvancedSettings")
            .Select(element => (string?)element.Attribute("originalCS"))
            .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;
        XYZValue? lastActiveOrigin = ReadPoint(root.Descendants("LastActiveGeoReference").Elements("Origin").FirstOrDefault());
        XYZValue? georeferenceOrigin = ReadPoint(root.Descendants("GeoReference").Elements("Origin").FirstOrDefault());
        List<XElement> voxelRuntime = root.Descendants("VoxelTreeRunTime").ToList();
        // The translation is a candidate only when exactly one VoxelTreeRunTime element exists;
        // with none or several it stays null.
        XYZValue? voxelTranslation = voxelRuntime.Count == 1 ? ReadPoint(voxelRuntime[0].Element("Translation")) : null;
        XYZValue? shotInfoTransform = ReadPoint(root.Descendants("ShotInfo").Descendants("tform").Elements("T").FirstOrDefault());
        (XYZValue? Point, string Source) effectiveOrigin = new[]
        {
            (Point: lastActiveOrigin, Source: "LastActiveGeoReference/Origin"),
            (Point: voxelTranslation, Source: "Nodes/VoxelTreeRunTime/Translation"),
            (Point: shotInfoTransform, Source: "Project/ShotInfo/OrientedBoundingBox/tform/T")
        }.FirstOrDefault(candidate => IsNonZero(candidate.Point));

        // If no candidate is non-zero, FirstOrDefault returns the default tuple with a null Point
        // and Source, giving origin (0,0,0) and source "none". Example: last-active origin (0,0,0)
        // and voxel translation (10,20,0) select the voxel translation.
        XYZValue finalOrigin = effectiveOrigin.Point ?? default;
        string origin = effectiveOrigin.Source ?? "none";
        // Given the selection above, this is true exactly when some candidate was chosen.
        bool hasTransform = origin != "none" && IsNonZero(effectiveOrigin.Point);
        string globalTransform = FormatAttributes(root.Descendants("GlobalTransformation").FirstOrDefault());
        string unitType = FormatAttributes(root.Descendants("UnitType").FirstOrDefault());
        // Gives one entry per LaserRegInfo element; with no such elements it is an empty string,
        // not "none".
        string laserRegInfo = string.Join("; ", root.Descendants("LaserRegInfo").Select(element => FormatAttributes(element)));
        string structureSummary = $"root={root.Name.LocalName}; xmlEntry={xmlEntry}; elementNames={string.Join(",", root.Descendants().Select(element => element.Name.LocalName).Distinct().OrderBy(name => name))}";

        // The GeoReference origin is only reported as text and never competes for the effective
        // origin.
        return new RcpMetadata(filePath, coordinateSystem, originalCs, finalOrigin, origin, hasTransform,
            georeferenceOrigin?.ToString() ?? "none", globalTransform, unitType, laserRegInfo, voxelRuntime.Count, structureSummary);
    }

    /// <summary>
    /// A .rcp/.rcs file that is not a zip, or that has no .xml entry, falls through to a plain XML
    /// read; other extensions go straight to it.
    /// </summary>
    private static XDocument LoadMetadataDocument(string filePath)
    {
        string extension = Path.GetExtension(filePath);
        if (string.Equals(extension, ".rcp", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".rcs", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                using ZipArchive archive = ZipFile.OpenRead(filePath);
                ZipArchiveEntry? xmlEntry = archive.Entries.FirstOrDefault(entry => entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
                if (xmlEntry is not null)
                {
                    using Stream entryStream = xmlEntry.Open();
                    return XDocument.Load(entryStream, LoadOptions.PreserveWhitespace);
                }
            }
            catch (InvalidDataException)
            {
                // The file may be a direct XML metadata file even if it uses the .rcs extension.
            }
        }

        try
        {
            using FileStream xmlStream = File.OpenRead(filePath);
            return XDocument.Load(xmlStream, LoadOptions.PreserveWhitespace);
        }
        catch (Exception exception) when (exception is InvalidDataException or XmlException)
        {
            // Only errors from the plain-file read are wrapped here.
            throw new InvalidDataException("The linked ReCap file is not a supported .rcp/.rcs metadata container or valid XML metadata file.", exception);
        }
    }

    private static string GetXmlEntryName(string filePath, XDocument document)
    {
        if (string.Equals(Path.GetExtension(filePath), ".rcp", StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetExtension(filePath), ".rcs", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                using ZipArchive archive = ZipFile.OpenRead(filePath);
                return archive.Entries.FirstOrDefault(entry => entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))?.FullName ?? "direct-xml";
            }
            catch (InvalidDataException)
            {
                return "direct-xml";
            }
        }

        // For non-archive extensions this returns the root element's name rather than an entry
        // name.
        return document.Root?.Name.LocalName ?? "direct-xml";
    }

    /// <summary>
    /// The Value attribute wins over element text; text is trimmed, so "&lt;A&gt; x &lt;/A&gt;"
    /// yields "x", and a missing element yields "".
    /// </summary>
    private static string Value(XElement? element) => (string?)element?.Attribute("Value") ?? element?.Value.Trim() ?? string.Empty;

    private static XYZValue? ReadPoint(XElement? element)
    {
        if (element is null)
        {
            return null;
        }

        // If any axis fails to parse, the whole point is null.
        if (!TryCoordinate(element, "X", out double x) || !TryCoordinate(element, "Y", out double y) || !TryCoordinate(element, "Z", out double z))
        {
            return null;
        }

        return new XYZValue(x, y, z);
    }

    /// <summary>
    /// Tries the upper-case attribute first, then the lower-case one, so both X="1" and x="1" are
    /// accepted.
    /// </summary>
    private static bool TryCoordinate(XElement element, string name, out double value)
        => TryDouble(element.Attribute(name), out value) || TryDouble(element.Attribute(name.ToLowerInvariant()), out value);

    /// <summary>
    /// The invariant culture makes "1.5" parse the same on any locale; a missing attribute gives a
    /// null string and returns false.
    /// </summary>
    private static bool TryDouble(XAttribute? attribute, out double value)
        => double.TryParse(attribute?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Exact comparison, so even a tiny offset counts as non-zero.
    /// </summary>
    private static bool IsNonZero(XYZValue? point) => point is not null && (point.Value.X != 0 || point.Value.Y != 0 || point.Value.Z != 0);

    /// <summary>
    /// A missing element gives "none"; an element with no attributes gives an empty string.
    /// </summary>
    private static string FormatAttributes(XElement? element)
        => element is null ? "none" : string.Join(", ", element.Attributes().Select(attribute => $"{attribute.Name.LocalName}={attribute.Value}"));
}
