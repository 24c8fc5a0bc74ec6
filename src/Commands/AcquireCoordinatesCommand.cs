/*
 * Starts the Acquire Coordinates window from Revit and holds the static steps that the window and
 * the example host call: reading the internal origin's current shared position, computing a
 * real-world coordinate from the linked point cloud's ReCap metadata, and writing that coordinate
 * back in one transaction. ComputeCoordinateData reads the file through RcpFileReader. It
 * subtracts the instance's placement from the registration origin and maps the coordinate system
 * name to an EPSG code when CrsAliasMap knows it. Values passed between these methods are in
 * metres, while Revit's positions and transforms are in feet, so each boundary converts with
 * 0.3048.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PointCloudGeoref.Core;
using PointCloudGeoref.UI;

namespace PointCloudGeoref.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class AcquireCoordinatesCommand : IExternalCommand
{
    private const string CommandName = "AcquireCoordinates";
    /// <summary>
    /// One foot is 0.3048 m, so feet × 0.3048 gives metres; for example, 100 ft is 30.48 m.
    /// </summary>
    private const double MetersPerFoot = 0.3048;

    /// <summary>
    /// The window is shown with Show rather than ShowDialog, so Execute returns Succeeded at once.
    /// Later changes from the window go through the external event created here.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // This is declared outside the try so the catch can still hand it, possibly null, to the
        // logger.
        Document? document = null;
        try
        {
            document = commandData?.Application?.ActiveUIDocument?.Document;
            // A missing command data, application, UI document or document all end up here. The
            // catch turns the exception into the message and an error dialog, and returns Failed.
            if (document is null)
            {
                throw new InvalidOperationException("No active Revit document is available for Acquire Coordinates.");
            }

            var handler = new RevitEventHandler();
            var externalEvent = ExternalEvent.Create(handler);
            var window = new AcquireCoordinatesWindow(commandData!, document, externalEvent, handler);
            window.Show();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            GeorefLogger.Exception(document, CommandName, ex);
            message = $"Acquire Coordinates could not start: {ex.Message}";
            CommandSupport.ShowError(message, "Acquire Coordinates");
            return Result.Failed;
        }
    }

    /// <summary>The shared coordinates of the model's internal origin, in metres, and its coordinate system.</summary>
    public static CurrentCoordinateData GetCurrentCoordinateData(Document document)
    {
        // Shared coordinates of the internal origin come back in feet and are scaled to metres
        // below; for example, an EastWest of 1000 ft becomes 304.8 m.
        ProjectPosition position = document.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
        string system = document.SiteLocation.GeoCoordinateSystemId;
        return new CurrentCoordinateData(
            new XYZ(position.EastWest, position.NorthSouth, position.Elevation) * MetersPerFoot,
            string.IsNullOrWhiteSpace(system) ? "Not set" : system);
    }

    /// <summary>
    /// The real-world coordinate of the model's internal origin, read from the point cloud's
    /// .rcp/.rcs registration, or null when the file holds no real-world registration.
    /// </summary>
    public static AcquireCoordinateResult? ComputeCoordinateData(Document document, PointCloudInstance instance)
    {
        var type = (PointCloudType)document.GetElement(instance.GetTypeId());
        string filePath = ModelPathUtils.ConvertModelPathToUserVisiblePath(type.GetPath());
        // The transform's origin is the instance placement in feet. Only the origin is used
        // further down; the basis vectors are not read.
        Transform transform = instance.GetTransform();
        GeorefLogger.Transform(document, CommandName, "Point cloud instance transform", transform);
        // The ReCap project is only described for the log. If it cannot be reached, that is logged
        // and the computation goes on from the file itself.
        try
        {
            GeorefLogger.Text(document, CommandName, "ReCap API surface", ReCapApiProbe.DescribeSurface(ReCapApiProbe.GetProject(type)));
        }
        catch (Exception ex)
        {
            GeorefLogger.Text(document, CommandName, "ReCap API project unavailable", ex.Message);
        }

        RcpMetadata metadata = RcpFileReader.Read(filePath);
        GeorefLogger.Text(document, CommandName, "ReCap metadata structure", metadata.StructureSummary);
        // With no real-world registration in the file, nothing is computed and the caller gets
        // null.
        if (!metadata.HasRealWorldRegistration)
        {
            GeorefLogger.Text(document, CommandName, "No real-world registration found in the point cloud metadata", $"file={filePath}");
            return null;
        }

        XYZ registrationOrigin = new XYZ(metadata.RegistrationOrigin.X, metadata.RegistrationOrigin.Y, metadata.RegistrationOrigin.Z);
        XYZ instanceOrigin = transform.Origin * MetersPerFoot;
        // Traced: with a registration origin of (650000, 6860000, 50) m and an instance at (100,
        // 50, 0) ft, which is (30.48, 15.24, 0) m, the coordinate is (649969.52, 6859984.76, 50)
        // m.
        XYZ coordinate = registrationOrigin - instanceOrigin;
        // The code first tries the current coordinate system name, then the original one. If
        // neither maps to EPSG, the raw name is kept; that may be blank, and the report then shows
        // "not recognized".
        string system = CrsAliasMap.TryGetEpsg(metadata.CoordinateSystem, out string epsg) || CrsAliasMap.TryGetEpsg(metadata.OriginalCoordinateSystem, out epsg)
            ? epsg
            : metadata.CoordinateSystem;
        string source = $"{Path.GetFileName(filePath)} ({metadata.RegistrationSource})";
        string report = string.Join(Environment.NewLine,
            $"File: {filePath}",
            $"Coordinate system: {metadata.CoordinateSystem} -> {(string.IsNullOrWhiteSpace(system) ? "not recognized" : system)}",
            $"Original CS: {metadata.OriginalCoordinateSystem}",
            $"Registration origin (m): {metadata.RegistrationOrigin} from {metadata.RegistrationSource}",
            $"Instance origin (m): {Format(instanceOrigin)}",
            $"Computed coordinate (m): {Format(coordinate)}",
            $"GeoReferenceOrigin: {metadata.GeoReferenceOrigin}",
            $"GlobalTransformation: {metadata.GlobalTransformation}",
            $"UnitType: {metadata.UnitType}",
            $"RegistrationFlags: {metadata.RegistrationFlags}",
            $"ScanNodeCount: {metadata.ScanNodeCount}");

        // Values go to the log in feet, matching the transform origin, which is already in feet.
        GeorefLogger.Info(document, CommandName, $"Acquired coordinate; system={system}; source={source}",
            ("registration origin", ToFeet(registrationOrigin)),
            ("instance origin", transform.Origin),
            ("coordinate", ToFeet(coordinate)));
        return new AcquireCoordinateResult(coordinate, system, source, report);
    }

    /// <summary>Sets the internal origin's shared coordinates (metres) and the coordinate system, as ticked.</summary>
    public static bool ApplyCoordinate(Document document, XYZ? coordinate, string? system, string? source, bool applyXY, bool applyZ, bool applySystem)
    {
        // Returns false without touching the document when there is no coordinate or nothing would
        // change. A ticked system with a blank code counts as nothing.
        if (coordinate is null || !(applyXY || applyZ || (applySystem && !string.IsNullOrWhiteSpace(system))))
        {
            return false;
        }

        ProjectLocation location = document.ActiveProjectLocation;
        // The current position is read first so that unticked parts keep their values. For
        // example, with applyXY true and applyZ false, the elevation stays as before and the angle
        // is always kept.
        ProjectPosition before = location.GetProjectPosition(XYZ.Zero);
        string siteBefore = CoordinateSystemService.DescribeSiteLocation(document.SiteLocation);
        using var transaction = new Transaction(document, "Acquire Coordinates");
        try
        {
            transaction.Start();
            if (applyXY || applyZ)
            {
                location.SetProjectPosition(XYZ.Zero, new ProjectPosition(
                    applyXY ? GeorefLogger.FeetFromMeters(coordinate.X) : before.EastWest,
                    applyXY ? GeorefLogger.FeetFromMeters(coordinate.Y) : before.NorthSouth,
                    applyZ ? GeorefLogger.FeetFromMeters(coordinate.Z) : before.Elevation,
                    before.Angle));
            }
            if (applySystem && !string.IsNullOrWhiteSpace(system))
            {
                CoordinateSystemService.SetGeoCoordinateSystem(document, system);
            }
            transaction.Commit();
        }
        catch (Exception ex)
        {
            // Rollback happens only while the transaction is still Started, for instance when
            // Start itself has not run. The exception is then rethrown so callers see the failure.
            if (transaction.GetStatus() == TransactionStatus.Started)
            {
                transaction.RollBack();
            }
            GeorefLogger.Exception(document, CommandName, ex);
            throw;
        }

        ProjectPosition after = location.GetProjectPosition(XYZ.Zero);
        GeorefLogger.Info(document, CommandName,
            $"Applied acquired coordinate; source={source}; applyXY={applyXY}; applyZ={applyZ}; applySystem={applySystem}; " +
            $"SiteLocation before={siteBefore}; after={CoordinateSystemService.DescribeSiteLocation(document.SiteLocation)}",
            ("project position before", new XYZ(before.EastWest, before.NorthSouth, before.Elevation)),
            ("project position after", new XYZ(after.EastWest, after.NorthSouth, after.Elevation)));
        // True means the transaction committed.
        return true;
    }

    private static XYZ ToFeet(XYZ meters)
        => new XYZ(GeorefLogger.FeetFromMeters(meters.X), GeorefLogger.FeetFromMeters(meters.Y), GeorefLogger.FeetFromMeters(meters.Z));

    private static string Format(XYZ value) => new XYZValue(value.X, value.Y, value.Z).ToString();
}
