/*
 * Signs in through LicensingService against the licence stand-in (stubs/licence_server.py, started
 * here on a free loopback port) and against a loopback port where nothing listens. The service's
 * roaming AppData folder is pointed at a temporary folder through XDG_CONFIG_HOME, which Mono's
 * Environment.GetFolderPath reads, so no real user folder is touched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SmartDoorManagementSystem.Services;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    [Collection("AppData")]
    public class LicensingServiceTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "licensing_" + Guid.NewGuid().ToString("N"));
        private readonly string _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public LicensingServiceTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            Environment.SetEnvironmentVariable("DOORCAD_LICENSING_URL", null);
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void RefusedSignInShowsTheServersMessageAndStoresNothing()
        {
            string stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/licence_server.py"));
            var server = Process.Start(new ProcessStartInfo("python3", "\"" + stub + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Environment.SetEnvironmentVariable("DOORCAD_LICENSING_URL", "http://127.0.0.1:" + server.StandardOutput.ReadLine().Trim());
                var licensing = new LicensingService();

                Assert.False(licensing.Authenticate("user-1", "user@example.test", out string error));

                // The stand-in answers 401 with an error code and a message, which the service joins.
                Assert.Equal("[NO_SUBSCRIPTION] No active subscription for this account.", error);
                string folder = Path.Combine(_dir, "SmartDoorManagement");
                Assert.True(Directory.Exists(folder));
                Assert.Empty(Directory.GetFileSystemEntries(folder));
                Assert.False(licensing.IsSessionValid(out LicenseData data));
                Assert.Null(data);
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void SignInWithNoServerReportsThatItCannotConnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("DOORCAD_LICENSING_URL", "http://127.0.0.1:" + port);

            Assert.False(new LicensingService().Authenticate("user-1", "user@example.test", out string error));

            Assert.Equal("Unable to connect to the server. Please check your internet connection and try again.", error);
        }
    }
}
