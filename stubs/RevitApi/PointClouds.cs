// Stand-in for Autodesk Revit's API (RevitAPI.dll) and the ReCap SDK (AdskRcManaged.dll):
// a linked point cloud file, with only the members PointCloudGeoref calls.
using Autodesk.RealityComputing.Managed;

namespace Autodesk.Revit.DB
{
    public class PointCloudType : Element
    {
        private readonly string path;

        private PointCloudType(string path) => this.path = path;

        /// <summary>Links the file <paramref name="typeIdentifier"/> into the document.</summary>
        public static PointCloudType Create(Document document, string engineIdentifier, string typeIdentifier)
            => document.Add(new PointCloudType(typeIdentifier));

        public ModelPath GetPath() => new(path);

        public RCProject GetReCapProject() => new();
    }

    public class PointCloudInstance : Element
    {
        private readonly ElementId typeId;
        private readonly Transform transform;

        private PointCloudInstance(ElementId typeId, Transform transform)
        {
            this.typeId = typeId;
            this.transform = transform;
        }

        public static PointCloudInstance Create(Document document, ElementId typeId, Transform transform)
            => document.Add(new PointCloudInstance(typeId, transform));

        public Transform GetTransform() => transform;

        public ElementId GetTypeId() => typeId;
    }

    public class ModelPath
    {
        internal ModelPath(string path) => UserVisiblePath = path;
        internal string UserVisiblePath { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.UserVisiblePath;
    }
}

namespace Autodesk.RealityComputing.Managed
{
    /// <summary>The ReCap SDK's project; src/ only describes its public surface.</summary>
    public class RCProject
    {
        internal RCProject()
        {
        }
    }
}
