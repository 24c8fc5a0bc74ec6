/*
 * Gives each test its own temp folder holding the model path, the point cloud metadata files and
 * the log file. Each linked cloud gets its own file and a type that points to it.
 */
using Autodesk.Revit.DB;

namespace PointCloudGeoref.Tests;

/// <summary>A saved model in its own temp folder, as the host makes it, with point cloud files written beside it.</summary>
internal sealed class TestModel
{
    /// <summary>
    /// The origin values here are metres, the same units the acquire test uses when it subtracts
    /// the instance offset.
    /// </summary>
    public const string Lambert93Cloud =
        "<Project><CoordinateSystem Value=\"Lambert93\"/>" +
        "<LastActiveGeoReference><Origin X=\"652130.25\" Y=\"6862450.5\" Z=\"35.75\"/></LastActiveGeoReference></Project>";

    public TestModel()
    {
        Folder = Directory.CreateTempSubdirectory("PointCloudGeoref").FullName;
        Document = new Document(Path.Combine(Folder, "Model.rvt"));
    }

    public string Folder { get; }
    public Document Document { get; }
    /// <summary>
    /// Reads the log written beside the model, and throws if nothing has been logged yet.
    /// </summary>
    public string Log => File.ReadAllText(Path.Combine(Folder, "PointCloudGeoref_Log.txt"));

    public string WriteFile(string name, string content)
    {
        string path = Path.Combine(Folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    public PointCloudInstance LinkCloud(string metadataXml, XYZ offsetFeet)
    {
        // A GUID in the file name lets several clouds be linked into one model without overwriting
        // each other's metadata.
        PointCloudType type = PointCloudType.Create(Document, "rcp", WriteFile($"cloud{Guid.NewGuid():N}.rcp", metadataXml));
        // The offset is a pure translation in feet, with no rotation.
        return PointCloudInstance.Create(Document, type.Id, Transform.CreateTranslation(offsetFeet));
    }
}
