/*
 * Launches the disk server once per test process and exposes its address and files. The first read
 * of Url runs Start through the Lazy. Start picks a free loopback port, creates a temporary root
 * holding a privacy policy page, starts the server DLL under dotnet with command-line
 * configuration, and waits until the port accepts connections. Root and PrivacyPolicy are set only
 * by that first read of Url.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The disk server stand-in for the test process: started once on a free loopback port with
    /// its own data folder and one account, stopped when the process ends.
    /// </summary>
    public static class Server
    {
        public const string Account = "alice";
        public const string Password = "secret-1";

        /// <summary>
        /// Lazy's default thread-safe mode makes concurrent first reads start a single server.
        /// </summary>
        private static readonly Lazy<string> _url = new Lazy<string>(Start);

        public static string Url => _url.Value;

        public static string Root { get; private set; }

        public static string PrivacyPolicy { get; private set; }

        private static string Start()
        {
            // Binding to port 0 lets the operating system choose a free port, and the listener is
            // stopped so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Root = Path.Combine(Path.GetTempPath(), "disk-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            PrivacyPolicy = Path.Combine(Root, "policy.html");
            File.WriteAllText(PrivacyPolicy, "<html><body>policy</body></html>");
            var url = $"http://127.0.0.1:{port}";
            var dll = Path.Combine(AppContext.BaseDirectory, "server", "DiskServer.dll");
            var process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { dll, $"--Urls={url}", $"--Disk:Root={Path.Combine(Root, "data")}", $"--Disk:Accounts:{Account}={Password}",
                    $"--Disk:PrivacyPolicy={PrivacyPolicy}", $"--Disk:Oem:urlResetPass={url}/reset", "--Disk:Oem:showResetPassLink=true",
                    $"--Disk:Oem:extensions:0:title=Help", $"--Disk:Oem:extensions:0:url={url}/help" },
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Kill(true) ends the whole process tree when the tests exit, and the
            // InvalidOperationException raised when the process has already exited is ignored.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { process.Kill(true); } catch (InvalidOperationException) { } };
            // 300 tries spaced 100 ms apart give the server about 30 seconds to begin listening.
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, port);
                    return url;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // The server's error output is included so a failed start shows why.
            throw new InvalidOperationException("the disk server stand-in did not start: " + process.StandardError.ReadToEnd());
        }
    }
}
