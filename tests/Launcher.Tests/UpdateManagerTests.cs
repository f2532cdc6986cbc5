/*
 * Runs UpdateManager against the UpdateServer stub on a free local port, serving a release folder.
 * The tests check that updating ends, with nothing downloaded into zalvalor, for an up-to-date
 * client, for a wrong password and for a stopped server. xUnit builds a new instance for each
 * test, so every test gets its own folders and server, and Dispose stops that server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Updater;
using Xunit;

namespace Launcher.Tests
{
    public class UpdateManagerTests : IDisposable
    {
        string release = TestDatabase.NewFolder();
        string zalvalor = TestDatabase.NewFolder();
        string serverUrl;
        UpdateServer.UpdateServer server;

        public UpdateManagerTests()
        {
            File.WriteAllText(Path.Combine(release, "release.ini"), "[1]\nname=Sample\npassword=secret\nACP=1.1.0.0\ndatafile=datafile-1.0-1-2\n");
            File.WriteAllText(Path.Combine(release, "Setup.exe"), "installer");
            // Port 0 lets the OS choose a free port, which is read and released so the server can
            // bind it.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            serverUrl = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            server = new UpdateServer.UpdateServer(serverUrl, release);
            // Serve loops until the listener closes, so it runs on a pool thread and returns after
            // Stop.
            Task.Run(() => server.Serve());
        }

        public void Dispose()
        {
            server.Stop();
        }

        bool UpdateEnds(string password)
        {
            ServerInfo serverInfo = new ServerInfo(serverUrl, "requireUpdate", "requireInstaller", "deleteInstaller", "requireMD5");
            FileVersion[] programVersions = { new FileVersion("ACP", "1.1.0.0"), null, new FileVersion("Launcher", "1.0.0.0") };
            UpdateManager updateManager = new UpdateManager(serverInfo, 1, "Sample", password, programVersions, new[] { "datafile-1.0-1-2", null }, "", zalvalor, 1);
            bool ended = false;
            updateManager.EndUpdating += (sender, e) => ended = true;
            // ended is read right after Update returns, so the asserts expect EndUpdating to have
            // been raised before that.
            updateManager.Update(false);
            return ended;
        }

        [Fact]
        public void UpToDateEndsWithNothingDownloaded()
        {
            Assert.True(UpdateEnds("secret"));
            Assert.Empty(Directory.GetFiles(zalvalor));
        }

        [Fact]
        public void WrongPasswordEndsWithNothingDownloaded()
        {
            Assert.True(UpdateEnds("wrong"));
            Assert.Empty(Directory.GetFiles(zalvalor));
        }

        [Fact]
        public void NoServerListeningEndsWithoutException()
        {
            // With the listener closed, every request from UpdateManager fails to connect.
            server.Stop();

            Assert.True(UpdateEnds("secret"));
        }
    }
}
