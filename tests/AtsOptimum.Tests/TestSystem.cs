/*
 * Creates StandInHost instances rooted at the test binaries folder, on a chosen drive file or on
 * the sample drive with extra lines. It also copies folders and reads or sets a model attribute by
 * path through whichever of the host's three models holds it. The assembly attribute makes xUnit
 * run the test collections one at a time.
 */
using System;
using System.IO;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AtsOptimum.Tests
{
    /// <summary>Builds the stand-in system as the host does, on a drive file of tests/AtsOptimum.Tests/Drives.</summary>
    internal static class TestSystem
    {
        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        public static StandInHost Create(string driveFile = "ATS490-OptionBoard135.drive")
        {
            // A drive file is looked for under Drives first and otherwise taken from the folder
            // root.
            var drive = Path.Combine(Folder, "Drives", driveFile);
            return new StandInHost(Folder, File.Exists(drive) ? drive : Path.Combine(Folder, driveFile));
        }

        /// <summary>The sample drive with these drive file lines added; a key given again replaces the sample's.</summary>
        public static StandInHost CreateWith(params string[] driveLines)
        {
            // The temp file is deleted in finally once the host is constructed, so it exists only
            // during the constructor call.
            var drive = Path.GetTempFileName();
            File.WriteAllText(drive, File.ReadAllText(Path.Combine(Folder, "ATS490-OptionBoard135.drive")) + string.Join("\n", driveLines) + "\n");
            try
            {
                return new StandInHost(Folder, drive);
            }
            finally
            {
                File.Delete(drive);
            }
        }

        public static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>The value of a model attribute, whichever model holds it.</summary>
        public static string Value(this StandInHost host, string path) =>
            (host.Topology.parameterManagerPort.GetAttribute(path)
             ?? host.Environment.parameterManagerPort.GetAttribute(path)
             ?? host.DriveParameters.parameterManagerPort.GetAttribute(path))?.AsString();

        /// <summary>
        /// Looks in Topology, then Environment, then DriveParameters. Unlike Value, a path found in
        /// none of them throws NullReferenceException instead of giving null.
        /// </summary>
        public static void Set(this StandInHost host, string path, object value) =>
            (host.Topology.parameterManagerPort.GetAttribute(path)
             ?? host.Environment.parameterManagerPort.GetAttribute(path)
             ?? host.DriveParameters.parameterManagerPort.GetAttribute(path)).ChangeFrom(null, value);
    }
}
