/*
 * Lets the user pick one linked point cloud in the active document, with a filter that admits only
 * point cloud instances, and turns Revit's pick cancellation into the .NET
 * OperationCanceledException.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using PointCloudGeoref.UI;

namespace PointCloudGeoref.Core;

internal static class CommandSupport
{
    /// <summary>
    /// MessageWindow.Show takes the title first, the reverse of this method's parameter order.
    /// </summary>
    public static void ShowError(string message, string title) => MessageWindow.Show(title, message);

    public static PointCloudInstance PickPointCloud(ExternalCommandData commandData)
    {
        UIDocument uiDocument = commandData.Application.ActiveUIDocument;
        try
        {
            Reference reference = uiDocument.Selection.PickObject(ObjectType.Element, new PointCloudSelectionFilter(), "Select a linked point cloud");
            // The cast holds because the selection filter admits only PointCloudInstance elements.
            return (PointCloudInstance)uiDocument.Document.GetElement(reference);
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
        {
            // Revit's exception stays reachable as the inner exception.
            throw new OperationCanceledException("Point cloud selection was cancelled.", ex);
        }
    }

    private sealed class PointCloudSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) => elem is PointCloudInstance;

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
