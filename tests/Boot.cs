using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
            Environment.SetEnvironmentVariable("DISK_SERVER", Server.Url);
            Bootstrapper.Initialize(new Application.Config { DeviceName = "tests", UserAgent = "Tests 1.0.0.0" });
            global::Common.Helpers.CacheHelper.Init(100);
            return path;
        });

        public static string DataPath => _dataPath.Value;

        /// <summary>
        /// Signs the shared API client in as the server's account, as the app does after login.
        /// </summary>
        public static void SignIn()
        {
            _ = DataPath;
            XSetting.Config.CurrentAccount = Server.Account;
            XSetting.Config.CurrentPassword = Server.Password;
            global::Common.Helpers.ApiHelper.ResetAuth();
        }

        /// <summary>
        /// Starts the privacy policy helper anew (as a restart does) on a folder of the data path.
        /// </summary>
        public static global::Common.Helpers.PrivacypolicyHelper RestartPrivacyPolicy()
        {
            var folder = Directory.CreateDirectory(Path.Combine(DataPath, "policy")).FullName;
            typeof(global::Common.Helpers.PrivacypolicyHelper).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            global::Common.Helpers.PrivacypolicyHelper.Init(folder);
            return global::Common.Helpers.PrivacypolicyHelper.Default;
        }

        /// <summary>
        /// A restart of the two libraries over the same data folder: they are loaded again in a
        /// context of their own, so their statics start anew, and initialized; gives that
        /// context's XSetting type.
        /// </summary>
        public static Type Restart()
        {
            _ = DataPath;
            var context = new Libraries();
            var common = context.LoadFromAssemblyName(new AssemblyName("Common"));
            var config = Activator.CreateInstance(context.LoadFromAssemblyName(new AssemblyName("Application")).GetType("Application.Config"));
            common.GetType("Common.Bootstrapper").GetMethod("Initialize").Invoke(null, new[] { config });
            return common.GetType("Common.XSetting");
        }

        private class Libraries : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
                => name.Name is "Common" or "Application" or "SQLite-net" || name.Name.StartsWith("SQLitePCLRaw") ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }

        /// <summary>
        /// A new folder for one test, under /Documents.
        /// </summary>
        public static string NewFolder(string name) => "/Documents/" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Uploads the bytes as the file href through UploadHelper, dated time when given.
        /// </summary>
        public static global::Common.Helpers.Status Upload(string href, byte[] bytes, DateTime? time = null)
        {
            var local = Path.Combine(DataPath, Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(local, bytes);
            if (time.HasValue) File.SetLastWriteTime(local, time.Value);
            return global::Common.Helpers.UploadHelper.UploadFile(local, Path.GetDirectoryName(href), Path.GetFileName(href)).Result.Code;
        }

        /// <summary>
        /// Where the server stand-in keeps the file href of the test account.
        /// </summary>
        public static string OnServer(string href) => Path.Combine(Server.Root, "data", Server.Account, "files", href.TrimStart('/'));
    }
}
