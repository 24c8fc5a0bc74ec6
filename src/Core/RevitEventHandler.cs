/*
 * Holds one pending action and runs it when Revit calls Execute with its UIApplication. Errors are
 * shown in a dialog and the action is then cleared.
 */
using Autodesk.Revit.UI;

namespace PointCloudGeoref.Core;

public class RevitEventHandler : IExternalEventHandler
{
    private Action<UIApplication>? _currentAction;

    public void Execute(UIApplication app)
    {
        try
        {
            _currentAction?.Invoke(app);
        }
        catch (Exception ex)
        {
            CommandSupport.ShowError(ex.Message, "Revit Event Handler Error");
        }
        finally
        {
            // Clearing here means each action runs at most once, even if it throws. A later
            // Execute without a new SetAction does nothing.
            _currentAction = null;
        }
    }

    public string GetName() => "PointCloudGeoref Event Handler";

    public void SetAction(Action<UIApplication> action)
    {
        // Replaces any action not yet executed.
        _currentAction = action;
    }
}
