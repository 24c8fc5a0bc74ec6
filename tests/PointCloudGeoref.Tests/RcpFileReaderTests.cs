/*
 * Tests for reading point cloud project metadata, both from plain XML files and from zip archives
 * that hold an XML entry. They check the coordinate system name, the order in which registration
 * origin sources are tried, the case where no origin is registered, and the exceptions for missing
 * or unreadable files.
 */
using System.IO.Compression;
using PointCloudGeoref.Core;
using Xunit;

namespace PointCloudGeoref.Tests;

public class RcpFileReaderTests
{
    /// <summary>
    /// A non-zero origin, which is what makes a cloud count as registered.
    /// </summary>
    private const string Registered = "<LastActiveGeoReference><Origin X=\"1\" Y=\"2\" Z=\"3\"/></LastActiveGeoReference>";

    /// <summary>
    /// Wraps a metadata body in a Project root that always names Lambert93 as its system.
    /// </summary>
    private static string Metadata(string body) => $"<Project><CoordinateSystem Value=\"Lambert93\"/>{body}</Project>";

    [Fact]
    public void Read_ZippedAndPlainXml_BothRead()
    {
        var model = new TestModel();
        string plain = model.WriteFile("plain.rcp", Metadata(Registered));
        string zipped = Path.Combine(model.Folder, "zipped.rcp");
        // The zipped variant holds the same XML under a nested entry path, which the structure
        // summary is expected to report.
        using (ZipArchive archive = ZipFile.Open(zipped, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("meta/project.xml").Open()))
        {
            writer.Write(Metadata(Registered));
        }

        foreach (string path in new[] { plain, zipped })
        {
            RcpMetadata metadata = RcpFileReader.Read(path);
            Assert.Equal("Lambert93", metadata.CoordinateSystem);
            Assert.Equal(new XYZValue(1, 2, 3), metadata.RegistrationOrigin);
            Assert.True(metadata.HasRealWorldRegistration);
        }
        Assert.Contains("xmlEntry=meta/project.xml", RcpFileReader.Read(zipped).StructureSummary);
    }

    /// <summary>
    /// A non-zero LastActiveGeoReference origin wins (X 1). An all-zero origin falls through to a
    /// single VoxelTreeRunTime translation (X 4). When two VoxelTreeRunTime translations are
    /// present, the ShotInfo bounding box translation is used (X 7).
    /// </summary>
    [Theory]
    [InlineData(Registered + "<VoxelTreeRunTime><Translation X=\"4\" Y=\"5\" Z=\"6\"/></VoxelTreeRunTime>", 1, "LastActiveGeoReference/Origin")]
    [InlineData("<LastActiveGeoReference><Origin X=\"0\" Y=\"0\" Z=\"0\"/></LastActiveGeoReference><VoxelTreeRunTime><Translation X=\"4\" Y=\"5\" Z=\"6\"/></VoxelTreeRunTime>", 4, "Nodes/VoxelTreeRunTime/Translation")]
    [InlineData("<VoxelTreeRunTime><Translation X=\"4\" Y=\"5\" Z=\"6\"/></VoxelTreeRunTime><VoxelTreeRunTime><Translation X=\"4\" Y=\"5\" Z=\"6\"/></VoxelTreeRunTime>" +
        "<ShotInfo><OrientedBoundingBox><tform><T x=\"7\" y=\"8\" z=\"9\"/></tform></OrientedBoundingBox></ShotInfo>", 7, "Project/ShotInfo/OrientedBoundingBox/tform/T")]
    public void Read_RegistrationOrigin_FollowsTheFallbackOrder(string body, double expectedX, string expectedSource)
    {
        var model = new TestModel();

        RcpMetadata metadata = RcpFileReader.Read(model.WriteFile("cloud.rcp", Metadata(body)));

        Assert.Equal(expectedX, metadata.RegistrationOrigin.X);
        Assert.Equal(expectedSource, metadata.RegistrationSource);
    }

    [Fact]
    public void Read_NoNonZeroOrigin_HasNoRealWorldRegistration()
    {
        var model = new TestModel();

        // An .rcs file name is read the same way, and an all-zero origin counts as no origin.
        RcpMetadata metadata = RcpFileReader.Read(model.WriteFile("cloud.rcs",
            Metadata("<LastActiveGeoReference><Origin X=\"0\" Y=\"0\" Z=\"0\"/></LastActiveGeoReference>")));

        Assert.False(metadata.HasRealWorldRegistration);
        Assert.Equal("none", metadata.RegistrationSource);
    }

    [Fact]
    public void Read_MissingOrUnreadableFile_Throws()
    {
        var model = new TestModel();

        Assert.Throws<FileNotFoundException>(() => RcpFileReader.Read(Path.Combine(model.Folder, "missing.rcp")));
        // Content that is neither a zip archive nor XML is rejected as invalid data, not treated
        // as empty metadata.
        Assert.Throws<InvalidDataException>(() => RcpFileReader.Read(model.WriteFile("binary.rcp", "not a zip, not XML")));
    }
}
