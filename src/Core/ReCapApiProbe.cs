/*
 * Fetches the ReCap project object behind a Revit point cloud type and uses reflection to list
 * that object's public methods and properties as text.
 */
using System.Reflection;
using Autodesk.Revit.DB;

namespace PointCloudGeoref.Core;

internal static class ReCapApiProbe
{
    public static object GetProject(PointCloudType pointCloudType)
        => pointCloudType.GetReCapProject();

    public static string DescribeSurface(object project)
    {
        // Uses the runtime type, so the listing reflects the concrete object. It also lists
        // property accessors such as get_Name among the methods.
        Type type = project.GetType();
        IEnumerable<string> methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
            .Select(method => $"method {method.Name} -> {method.ReturnType.FullName}({string.Join(", ", method.GetParameters().Select(parameter => parameter.ParameterType.FullName))})");
        IEnumerable<string> properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
            .Select(property => $"property {property.Name} -> {property.PropertyType.FullName}");
        return string.Join("; ", methods.Concat(properties));
    }
}
