/*
 * Lets the user label the active Revit model's shared coordinates with a geo coordinate system
 * given as an EPSG code. Execute finds the active document, creates an ExternalEvent around a new
 * RevitEventHandler and hands both to a window it shows. The static helpers take a document and
 * raw text and pass the text through NormalizeCode first. ExecuteTransaction commits the code and
 * logs the SiteLocation description before and after, while TryValidateCode applies the code in a
 * transaction that it rolls back rather than commits.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PointCloudGeoref.Core;
using PointCloudGeoref.UI;

namespace PointCloudGeoref.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class SpecifySystemCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Declared outside the try so the catch can still pass it to the logger, where it may be
        // null.
        Document? document = null;
        try
        {
            document = commandData?.Application?.ActiveUIDocument?.Document;
            if (document is null)
            {
                throw new InvalidOperationException("No active Revit document is available for Specify System.");
            }

            var handler = new RevitEventHandler();
            var externalEvent = ExternalEvent.Create(handler);
            var window = new SpecifySystemWindow(commandData!.Application, document, externalEvent, handler);
            // Show returns as soon as the window opens, so Succeeded here means only that the
            // window was opened, not that a system was set.
            window.Show();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            GeorefLogger.Exception(document, "SpecifySystem", ex);
            message = $"The coordinate system could not be set: {ex.Message}";
            CommandSupport.ShowError(message, "Specify System");
            return Result.Failed;
        }
    }

    public static bool ExecuteTransaction(
        Document document,
        string rawCode,
        bool fromList)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(rawCode))
            {
                throw new InvalidOperationException(
                    "No EPSG code was selected or entered. Choose a CRS from the list or enter an EPSG code directly.");
            }

            string code = NormalizeCode(rawCode);
            // Captured before the transaction so the log entry can compare the site location
            // before and after the change.
            string before = CoordinateSystemService.DescribeSiteLocation(document.SiteLocation);

            using var transaction = new Transaction(document, "SpecifySystem");
            transaction.Start();
            try
            {
                CoordinateSystemService.SetGeoCoordinateSystem(document, code);
                transaction.Commit();
            }
            catch
            {
                // The rollback runs only while the transaction is still Started. The rethrow sends
                // the error to the outer catch, which logs it and shows it to the user.
                if (transaction.GetStatus() == TransactionStatus.Started)
                {
                    transaction.RollBack();
                }
                throw;
            }

            string after = CoordinateSystemService.DescribeSiteLocation(document.SiteLocation);
            GeorefLogger.Text(
                document,
                "SpecifySystem",
                "Labeled model shared coordinates with coordinate system",
                $"code applied={code}; source={(fromList ? "CRS list" : "free-text entry")}; SiteLocation before={before}; after={after}; geometry repositioned=false");

            TaskDialog.Show(
                "Specify System",
                $"Coordinate system set to {code}.\n\nThis only labels the model's existing shared coordinates; it does not reposition the model. Positioning was handled by Acquire Coordinates.");
            return true;
        }
        catch (Exception ex)
        {
            GeorefLogger.Exception(document, "SpecifySystem", ex);
            CommandSupport.ShowError($"The coordinate system could not be set: {ex.Message}", "Specify System");
            // Failures are reported to the user here and not rethrown, so callers see only the
            // boolean.
            return false;
        }
    }

    public static bool TryValidateCode(Document document, string rawCode, out string error)
    {
        error = string.Empty;
        Transaction? transaction = null;
        try
        {
            if (string.IsNullOrWhiteSpace(rawCode))
            {
                throw new InvalidOperationException("Enter a coordinate system code to validate.");
            }

            string code = NormalizeCode(rawCode);
            // Validates by applying the code for real and undoing it, so a code is accepted only
            // if SetGeoCoordinateSystem accepts it.
            transaction = new Transaction(document, "SpecifySystem - Validate custom system");
            transaction.Start();
            CoordinateSystemService.SetGeoCoordinateSystem(document, code);
            transaction.RollBack();

            GeorefLogger.Text(
                document,
                "SpecifySystem",
                "Custom coordinate system validation succeeded",
                $"code={code}; transaction rolled back without changing the document");
            return true;
        }
        catch (Exception ex)
        {
            // If the input was blank the transaction is still null. If SetGeoCoordinateSystem
            // threw, the transaction is still Started and is rolled back here.
            if (transaction?.GetStatus() == TransactionStatus.Started)
            {
                transaction.RollBack();
            }
            GeorefLogger.Exception(document, "SpecifySystem", ex);
            error = ex.Message;
            return false;
        }
        finally
        {
            // Disposes the transaction on every path, including the early blank-input failure.
            transaction?.Dispose();
        }
    }

    /// <summary>
    /// Turns input into an EPSG-prefixed code. For example, " epsg: 2193 " becomes "EPSG:2193" (the
    /// prefix is matched case-insensitively and the text after it is trimmed). "2193" also becomes
    /// "EPSG:2193", and any other text is returned trimmed but otherwise unchanged.
    /// </summary>
    private static string NormalizeCode(string value)
    {
        string trimmed = value.Trim();
        if (System.Text.RegularExpressions.Regex.IsMatch(trimmed, "^EPSG:", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            return "EPSG:" + trimmed[5..].Trim();
        }
        return System.Text.RegularExpressions.Regex.IsMatch(trimmed, @"^\d+$") ? "EPSG:" + trimmed : trimmed;
    }
}
