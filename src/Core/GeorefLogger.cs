/*
 * Appends timestamped, pipe-separated lines to a text log beside the saved Revit document, or to a
 * per-user local application data folder when the document has no path. Info and Transform write
 * XYZ values in both feet and meters at G17 invariant precision. Exception and Transform build
 * their lines through Text. Every write goes through Append, which holds one lock and also copies
 * each line to a fixed secondary path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;

namespace PointCloudGeoref.Core
{
    internal static class GeorefLogger
    {
        private static readonly object Sync = new object();
        private const string DevLogPath = @"D:\Automation\PointCloudGeoref\Logs\PointCloudGeoref_Log.txt";

        /// <summary>
        /// Each named point adds a "name feet=(...) meters=(...)" segment, so (1, 0, 0) feet also
        /// logs as (0.3048, 0, 0) meters.
        /// </summary>
        public static void Info(Document document, string command, string description, params (string Name, XYZ Value)[] values)
        {
            string path = GetPath(document, out bool fallbackUsed);
            StringBuilder line = new StringBuilder();
            line.Append(Stamp()).Append(" | ").Append(command).Append(" | ").Append(description);
            if (fallbackUsed) line.Append(" | unsaved document fallback path used");
            foreach ((string name, XYZ value) in values)
                line.Append(" | ").Append(name).Append(" feet=").Append(Format(value)).Append(" meters=").Append(Format(ToMeters(value)));
            Append(path, line.ToString());
        }

        public static void Text(Document document, string command, string description, string details = "")
        {
            string path = GetPath(document, out bool fallbackUsed);
            string suffix = fallbackUsed ? " | unsaved document fallback path used" : string.Empty;
            // The details segment and its separator are added only when details is not blank.
            Append(path, $"{Stamp()} | {command} | {description}{suffix}{(string.IsNullOrWhiteSpace(details) ? string.Empty : " | " + details)}");
        }

        /// <summary>
        /// Logs a Transform: the origin in feet (Revit's storage unit) and
        /// meters, and each basis vector together with its length.
        /// </summary>
        public static void Transform(Document document, string command, string description, Transform transform)
        {
            Text(document, command, description,
                $"origin feet={Format(transform.Origin)} meters={Format(ToMeters(transform.Origin))}; " +
                $"basisX={Format(transform.BasisX)} magnitude={transform.BasisX.GetLength():G17}; " +
                $"basisY={Format(transform.BasisY)} magnitude={transform.BasisY.GetLength():G17}; " +
                $"basisZ={Format(transform.BasisZ)} magnitude={transform.BasisZ.GetLength():G17}");
        }

        public static void Exception(Document document, string command, Exception exception)
            => Text(document, command, "Exception caught", exception.ToString());

        /// <summary>
        /// Falls back when the document is null or its PathName is blank. For example, C:\P\a.rvt
        /// logs to C:\P\PointCloudGeoref_Log.txt. The folder is created here only on the fallback
        /// branch.
        /// </summary>
        public static string GetPath(Document document, out bool fallbackUsed)
        {
            fallbackUsed = string.IsNullOrWhiteSpace(document?.PathName);
            if (!fallbackUsed) return Path.Combine(Path.GetDirectoryName(document!.PathName)!, "PointCloudGeoref_Log.txt");
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PointCloudGeoref");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "UnsavedProject_Log.txt");
        }

        private static void Append(string path, string line)
        {
            // The lock keeps lines from concurrent callers in this process from interleaving
            // within either file.
            lock (Sync)
            {
                // Failures in this primary write are not caught, so they reach the calling
                // command.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.AppendAllText(path, line + Environment.NewLine, Encoding.UTF8);
                // The second write is wrapped so that any failure there is swallowed.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(DevLogPath)!);
                    File.AppendAllText(DevLogPath, line + Environment.NewLine, Encoding.UTF8);
                }
                catch
                {
                    // Development logging must never affect Revit command behavior.
                }
            }
        }

        /// <summary>
        /// The "O" format gives a round-trip timestamp that includes the local offset.
        /// </summary>
        private static string Stamp() => DateTimeOffset.Now.ToString("O", CultureInfo.InvariantCulture);
        /// <summary>
        /// Revit stores lengths in feet, and one foot is exactly 0.3048 meters.
        /// </summary>
        private static XYZ ToMeters(XYZ value) => value * 0.3048;
        private static string Format(XYZ value)
            => $"({value.X.ToString("G17", CultureInfo.InvariantCulture)}, {value.Y.ToString("G17", CultureInfo.InvariantCulture)}, {value.Z.ToString("G17", CultureInfo.InvariantCulture)})";

        /// <summary>
        /// Convenience: convert a metre value back to feet.
        /// </summary>
        public static double FeetFromMeters(double value) => value / 0.3048;

        /// <summary>Format a raw scalar at G17 invariant-culture precision.</summary>
        public static string FormatScalar(double value) => value.ToString("G17", CultureInfo.InvariantCulture);
    }
}
