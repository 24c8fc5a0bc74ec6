// Plays Revit's part for PointCloudGeoref where Revit is absent: makes a saved model (stand-in
// Document) in the temp folder, links the .rcp/.rcs given as a point cloud placed with an offset,
// then calls what the Acquire Coordinates and Specify System windows' buttons call.
// Usage: RevitHost <file.rcp|file.rcs> <EPSG code>
using System.Globalization;
using Autodesk.Revit.DB;
using PointCloudGeoref.Commands;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: RevitHost <file.rcp|file.rcs> <EPSG code>");
    return 2;
}

string folder = Path.Combine(Path.GetTempPath(), "PointCloudGeorefHost");
Directory.CreateDirectory(folder);
var document = new Document(Path.Combine(folder, "Model.rvt"));
PointCloudType type = PointCloudType.Create(document, "rcp", Path.GetFullPath(args[0]));
PointCloudInstance instance = PointCloudInstance.Create(document, type.Id, Transform.CreateTranslation(new XYZ(100, 50, 0)));

Print("Current", AcquireCoordinatesCommand.GetCurrentCoordinateData(document));

AcquireCoordinateResult? acquired = AcquireCoordinatesCommand.ComputeCoordinateData(document, instance);
if (acquired is null)
{
    Console.WriteLine("Acquire: no usable coordinate data was found in the point cloud.");
    return 1;
}
Console.WriteLine($"Acquired: {Format(acquired.Value.Coordinate!)} m, system {acquired.Value.System}, source {acquired.Value.Source}");
Console.WriteLine(acquired.Value.Report);

bool applied = AcquireCoordinatesCommand.ApplyCoordinate(document, acquired.Value.Coordinate, acquired.Value.System, acquired.Value.Source, true, true, true);
Console.WriteLine($"Apply: {applied}");
Print("After apply", AcquireCoordinatesCommand.GetCurrentCoordinateData(document));

bool valid = SpecifySystemCommand.TryValidateCode(document, args[1], out string error);
Console.WriteLine($"Validate {args[1]}: {(valid ? "valid" : error)}");
bool specified = SpecifySystemCommand.ExecuteTransaction(document, args[1], fromList: false);
Console.WriteLine($"Specify System: {specified}; system now {document.SiteLocation.GeoCoordinateSystemId}");
Console.WriteLine($"Log: {Path.Combine(folder, "PointCloudGeoref_Log.txt")}");
return 0;

static void Print(string label, CurrentCoordinateData data)
    => Console.WriteLine($"{label}: {Format(data.Coordinate)} m, system {data.System}");

static string Format(XYZ value)
    => string.Create(CultureInfo.InvariantCulture, $"E/W {value.X:0.###}, N/S {value.Y:0.###}, Elevation {value.Z:0.###}");
