/*
 * Two immutable value records pair a Revit point with its system name.
 */
using Autodesk.Revit.DB;

namespace PointCloudGeoref.Commands;

/// <summary>
/// Coordinate may be null while the text fields remain set.
/// </summary>
public readonly record struct AcquireCoordinateResult(XYZ? Coordinate, string System, string Source, string Report);

public readonly record struct CurrentCoordinateData(XYZ Coordinate, string System);
