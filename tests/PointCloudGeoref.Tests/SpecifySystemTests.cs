/*
 * Tests for setting a coordinate system by code. They check that applying a code writes it to the
 * site location and logs it, that validation alone never changes the model, that empty and
 * malformed codes give error messages, and that every region in the catalog manifest loads as many
 * entries as it declares.
 */
using PointCloudGeoref.Commands;
using PointCloudGeoref.Core;
using Xunit;

namespace PointCloudGeoref.Tests;

public class SpecifySystemTests
{
    [Fact]
    public void ExecuteTransaction_SetsTheSystemAndLogsBesideTheModel()
    {
        var model = new TestModel();

        // A bare number is expected to gain the EPSG: prefix, and fromList false is logged as a
        // free-text entry.
        Assert.True(SpecifySystemCommand.ExecuteTransaction(model.Document, "2154", fromList: false));

        Assert.Equal("EPSG:2154", model.Document.SiteLocation.GeoCoordinateSystemId);
        Assert.Contains("code applied=EPSG:2154; source=free-text entry", model.Log);
    }

    [Fact]
    public void TryValidateCode_ValidCode_LeavesTheModelAsItWas()
    {
        var model = new TestModel();

        Assert.True(SpecifySystemCommand.TryValidateCode(model.Document, "EPSG:3945", out string error));

        Assert.Equal(string.Empty, error);
        // After a successful validation the site's system id is still empty, so validation does
        // not apply the code.
        Assert.Equal(string.Empty, model.Document.SiteLocation.GeoCoordinateSystemId);
    }

    [Fact]
    public void TryValidateCode_EmptyOrInvalidCode_ReturnsTheMessage()
    {
        var model = new TestModel();

        // A code made only of whitespace is treated as empty.
        Assert.False(SpecifySystemCommand.TryValidateCode(model.Document, " ", out string emptyError));
        Assert.False(SpecifySystemCommand.TryValidateCode(model.Document, "Lambert 93", out string invalidError));

        Assert.Equal("Enter a coordinate system code to validate.", emptyError);
        Assert.Contains("not valid", invalidError);
        Assert.Equal(string.Empty, model.Document.SiteLocation.GeoCoordinateSystemId);
    }

    [Fact]
    public void Catalog_EachManifestRegionLoadsItsCountOfEntries()
    {
        var regions = CrsRegionCatalog.LoadManifest();

        Assert.NotEmpty(regions);
        // The count stored in each manifest region must match the number of entries LoadRegion
        // returns for it.
        Assert.All(regions, region => Assert.Equal(region.Count, CrsRegionCatalog.LoadRegion(region).Count));
    }
}
