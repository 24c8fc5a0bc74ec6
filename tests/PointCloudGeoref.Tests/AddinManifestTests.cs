/*
 * Loads the PointCloudGeoref.addin file that sits beside the built assembly and checks that it
 * registers exactly the two command classes. Each entry must be of type Command, must name this
 * assembly's file, and must point to a type that implements IExternalCommand.
 */
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using PointCloudGeoref.Commands;
using Xunit;

namespace PointCloudGeoref.Tests;

public class AddinManifestTests
{
    [Fact]
    public void Manifest_RegistersBothCommandsFromTheAssemblyBesideIt()
    {
        Assembly assembly = typeof(AcquireCoordinatesCommand).Assembly;
        string folder = Path.GetDirectoryName(assembly.Location)!;
        List<XElement> addIns = XDocument.Load(Path.Combine(folder, "PointCloudGeoref.addin")).Root!.Elements("AddIn").ToList();

        Assert.Equal(
            new[] { "PointCloudGeoref.Commands.AcquireCoordinatesCommand", "PointCloudGeoref.Commands.SpecifySystemCommand" },
            addIns.Select(addIn => addIn.Element("FullClassName")!.Value).Order());
        Assert.All(addIns, addIn =>
        {
            Assert.Equal("Command", (string?)addIn.Attribute("Type"));
            Assert.Equal(Path.GetFileName(assembly.Location), addIn.Element("Assembly")!.Value);
            Assert.True(typeof(IExternalCommand).IsAssignableFrom(assembly.GetType(addIn.Element("FullClassName")!.Value)));
        });
    }
}
