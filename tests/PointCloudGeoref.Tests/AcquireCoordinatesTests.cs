/*
 * Tests for the coordinate acquisition path, run against an in-memory model. A point cloud is
 * linked and picked, its metadata is turned into a coordinate and a system, and these are applied
 * to the project location and site. Other tests cover picking with no cloud, a cloud with no
 * registration, the fallbacks for the system name, applying only some parts, and calls that have
 * nothing to apply.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PointCloudGeoref.Commands;
using PointCloudGeoref.Core;
using Xunit;

namespace PointCloudGeoref.Tests;

public class AcquireCoordinatesTests
{
    [Fact]
    public void AcquireAndApply_PutsTheRegisteredCoordinateAndSystemOnTheModel()
    {
        var model = new TestModel();
        // The instance is moved by 100, 50 and 10 feet, so the applied coordinate should be the
        // registration origin minus that offset in metres.
        model.LinkCloud(TestModel.Lambert93Cloud, new XYZ(100, 50, 10));
        var commandData = new ExternalCommandData { Application = new UIApplication(new UIDocument(model.Document)) };

        PointCloudInstance picked = CommandSupport.PickPointCloud(commandData);
        AcquireCoordinateResult acquired = AcquireCoordinatesCommand.ComputeCoordinateData(model.Document, picked)!.Value;
        bool applied = AcquireCoordinatesCommand.ApplyCoordinate(
            model.Document, acquired.Coordinate, acquired.System, acquired.Source, applyXY: true, applyZ: true, applySystem: true);

        Assert.True(applied);
        CurrentCoordinateData current = AcquireCoordinatesCommand.GetCurrentCoordinateData(model.Document);
        // 100 ft × 0.3048 = 30.48 m, 50 ft gives 15.24 m and 10 ft gives 3.048 m, each taken from
        // the origin in Lambert93Cloud.
        Assert.Equal(652130.25 - 30.48, current.Coordinate.X, 6);
        Assert.Equal(6862450.5 - 15.24, current.Coordinate.Y, 6);
        Assert.Equal(35.75 - 3.048, current.Coordinate.Z, 6);
        // The Lambert93 name in the metadata is expected to map to this EPSG code.
        Assert.Equal("EPSG:2154", current.System);
        Assert.Contains("Applied acquired coordinate", model.Log);
    }

    [Fact]
    public void Pick_WithoutPointCloud_IsACancelledSelection()
    {
        var model = new TestModel();
        var commandData = new ExternalCommandData { Application = new UIApplication(new UIDocument(model.Document)) };

        // A model with no linked point cloud gives a cancelled selection, not a null instance.
        Assert.Throws<OperationCanceledException>(() => CommandSupport.PickPointCloud(commandData));
    }

    [Fact]
    public void Compute_WithoutRealWorldRegistration_ReturnsNull()
    {
        var model = new TestModel();
        // The metadata names a system but has no LastActiveGeoReference origin, so there is no
        // real-world registration to acquire.
        PointCloudInstance instance = model.LinkCloud("<Project><CoordinateSystem Value=\"Lambert93\"/></Project>", XYZ.Zero);

        Assert.Null(AcquireCoordinatesCommand.ComputeCoordinateData(model.Document, instance));
    }

    [Fact]
    public void Compute_System_FallsBackToOriginalCsThenToTheRawName()
    {
        var model = new TestModel();
        const string origin = "<LastActiveGeoReference><Origin X=\"1\" Y=\"2\" Z=\"3\"/></LastActiveGeoReference>";
        // Here the main system is "Local", so the system comes from originalCS and maps RGF93.CC49
        // to EPSG:3949.
        PointCloudInstance fromOriginal = model.LinkCloud(
            $"<Project><CoordinateSystem Value=\"Local\"/><ScanImportAdvancedSettings originalCS=\"RGF93.CC49\"/>{origin}</Project>", XYZ.Zero);
        PointCloudInstance unknown = model.LinkCloud($"<Project><CoordinateSystem Value=\"Local\"/>{origin}</Project>", XYZ.Zero);

        Assert.Equal("EPSG:3949", AcquireCoordinatesCommand.ComputeCoordinateData(model.Document, fromOriginal)!.Value.System);
        // Without originalCS, the unmapped raw name is returned as it is.
        Assert.Equal("Local", AcquireCoordinatesCommand.ComputeCoordinateData(model.Document, unknown)!.Value.System);
    }

    [Fact]
    public void Apply_XYOnly_KeepsElevationAngleAndSystem()
    {
        var model = new TestModel();
        using (var setup = new Transaction(model.Document, "setup"))
        {
            setup.Start();
            // Elevation 30 and angle 0.5 are set first so the test can see that an XY-only apply
            // keeps them.
            model.Document.ActiveProjectLocation.SetProjectPosition(XYZ.Zero, new ProjectPosition(1, 2, 30, 0.5));
            setup.Commit();
        }

        Assert.True(AcquireCoordinatesCommand.ApplyCoordinate(
            model.Document, new XYZ(1000, 2000, 99), "EPSG:2154", "test", applyXY: true, applyZ: false, applySystem: false));

        ProjectPosition position = model.Document.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
        // The coordinate is given in metres and stored in feet, so 1000 m becomes 1000 / 0.3048
        // ft.
        Assert.Equal(1000 / 0.3048, position.EastWest, 6);
        Assert.Equal(2000 / 0.3048, position.NorthSouth, 6);
        Assert.Equal(30, position.Elevation);
        Assert.Equal(0.5, position.Angle);
        Assert.Equal(string.Empty, model.Document.SiteLocation.GeoCoordinateSystemId);
    }

    [Fact]
    public void Apply_NothingToApply_ReturnsFalseAndLeavesTheModel()
    {
        var model = new TestModel();

        Assert.False(AcquireCoordinatesCommand.ApplyCoordinate(
            model.Document, new XYZ(1000, 2000, 99), "EPSG:2154", "test", applyXY: false, applyZ: false, applySystem: false));
        // Asking to apply the system with an empty system string also counts as nothing to apply.
        Assert.False(AcquireCoordinatesCommand.ApplyCoordinate(
            model.Document, new XYZ(1000, 2000, 99), string.Empty, "test", applyXY: false, applyZ: false, applySystem: true));

        CurrentCoordinateData current = AcquireCoordinatesCommand.GetCurrentCoordinateData(model.Document);
        // A zero-length coordinate shows that the project position is still at the origin.
        Assert.Equal(0, current.Coordinate.GetLength());
        Assert.Equal(string.Empty, model.Document.SiteLocation.GeoCoordinateSystemId);
    }
}
