using System;
using System.IO;
using Common;

namespace Tests
{
    /// <summary>
    /// Starts the common part once for the test process, on a new data folder.
    /// </summary>
    public static class Boot
    {
        private static readonly Lazy<string> _dataPath = new Lazy<string>(() =>
        {
            var path = Path.Combine(Path.GetTempPath(), "disk-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("DISK_DATA_PATH", path);
            Bootstrapper.Initialize(new Application.Config { DeviceName = "tests", UserAgent = "Tests 1.0.0.0" });
            return path;
        });

        public static string DataPath => _dataPath.Value;
    }
}
