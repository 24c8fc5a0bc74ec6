// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): only the members PointCloudGeoref calls.
// Revit makes the UI objects; here a host makes them for its Document.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Thrown when the user cancels a pick (Esc).</summary>
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ThemeChangedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Element = 1
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document document;

        internal Selection(Document document) => this.document = document;

        /// <summary>Picks the first element that the filter allows, as a user's click would; none is a cancelled pick.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            Element picked = document.Elements.FirstOrDefault(selectionFilter.AllowElement)
                ?? throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return new Reference(picked);
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        /// <summary>Stand-in only: Revit makes its UIApplication itself.</summary>
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            Running = this;
        }

        /// <summary>The session that ExternalEvent hands to its handler.</summary>
        internal static UIApplication Running { get; private set; }

        public UIDocument ActiveUIDocument { get; }

#pragma warning disable CS0067 // Revit raises it when the user switches theme; the stand-in has no theme switch.
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;
#pragma warning restore CS0067
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted = 0
    }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) => this.handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

        /// <summary>Revit runs the handler when it is idle; the stand-in runs it at once.</summary>
        public ExternalEventRequest Raise()
        {
            handler.Execute(UIApplication.Running);
            return ExternalEventRequest.Accepted;
        }
    }

    public enum TaskDialogResult
    {
        Close = 8
    }

    public class TaskDialog
    {
        /// <summary>Writes the dialog's title and message to standard output.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine($"[{title}] {mainInstruction}");
            return TaskDialogResult.Close;
        }
    }

    public enum UITheme
    {
        Light = 0,
        Dark = 1
    }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; } = UITheme.Light;
    }
}
