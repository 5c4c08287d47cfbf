/*
 * Runs real syncs end to end. A fixture starts a WebDAV server and the stub program on free
 * loopback ports. Each test writes config.json before building a SyncManager, so providers are
 * chosen as in the app. All tests in the class share one fixture, so whatever a test uploads is
 * still on the servers for the next one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CopySync.Models;
using CopySync.Sync;
using Xunit;

namespace CopySync.Tests
{
    // nginx (WebDAV) and the stubs/ program (Synology, cloud) on loopback, with config.json in a temp folder
    public class Servers : IDisposable
    {
        public readonly int DavPort = FreePort();
        public readonly int StubPort = FreePort();
        private readonly string _dir = Directory.CreateTempSubdirectory("copysync-tests").FullName;
        private readonly Process _nginx;
        private readonly Process _stub;

        public Servers()
        {
            // ApplicationData follows XDG_CONFIG_HOME on Linux, once the folder exists
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_dir, "config")).FullName);
            Directory.CreateDirectory(Path.Combine(_dir, "www"));
            // Basic-auth user list for the WebDAV server, matching the user and password the stub
            // is started with and SaveConfig writes.
            File.WriteAllText(Path.Combine(_dir, "htpasswd"), "alice:{PLAIN}secret\n");
            // Only PUT is added beyond plain reads, create_full_put_path lets the first upload
            // create the copysync folder, and every request needs basic auth.
            File.WriteAllText(Path.Combine(_dir, "nginx.conf"), $@"user root;
pid {_dir}/nginx.pid;
events {{ }}
http {{
    access_log off;
    client_body_temp_path {_dir}/body;
    server {{
        listen 127.0.0.1:{DavPort};
        root {_dir}/www;
        location / {{
            dav_methods PUT;
            create_full_put_path on;
            auth_basic ""CopySync"";
            auth_basic_user_file {_dir}/htpasswd;
        }}
    }}
}}");
            var nginx = File.Exists("/usr/sbin/nginx") ? "/usr/sbin/nginx" : "nginx";
            // daemon off keeps the server in the foreground, so the started process is the server
            // itself and Dispose can kill it.
            _nginx = Start(nginx, $"-p {_dir} -c {_dir}/nginx.conf -e {_dir}/error.log -g \"daemon off;\"", DavPort);
            var stub = Path.Combine(AppContext.BaseDirectory, "CopySync.Stubs.dll");
            // A 2-second session timeout lets the expired-session test finish in seconds instead
            // of waiting out the 900-second default.
            _stub = Start("dotnet", $"{stub} --urls http://127.0.0.1:{StubPort} --user alice --password secret --session-timeout 2 --Logging:LogLevel:Default=Warning", StubPort);
        }

        // Starts a server and waits until its port answers
        private static Process Start(string file, string args, int port)
        {
            var process = Process.Start(file, args);
            // Polls up to 300 times at 100 ms, about 30 seconds, and gives up early if the process
            // exits.
            for (int i = 0; i < 300 && !process.HasExited; i++)
            {
                try
                {
                    // A successful connection means the server is listening; a refused one throws
                    // SocketException and the loop waits.
                    using var client = new TcpClient("127.0.0.1", port);
                    return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException($"{file} did not start on port {port}");
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the system assign a free port, which is read and then
            // released for a server to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill(true) ends each process with its child processes before the temp folder,
            // holding the config and uploaded files, is deleted.
            _nginx.Kill(true);
            _stub.Kill(true);
            Directory.Delete(_dir, true);
        }
    }

    public class SyncTests : IClassFixture<Servers>
    {
        private readonly Servers _servers;

        public SyncTests(Servers servers)
        {
            _servers = servers;
        }

        // Writes config.json as the settings window does
        private void SaveConfig(string mode, string password)
        {
            // The fields of all three modes are filled, so the mode alone decides which provider
            // RefreshProviders builds.
            var config = new Config
            {
                sync_mode = mode,
                username = "alice",
                webdav_url = $"http://127.0.0.1:{_servers.DavPort}/copysync/history.json",
                cloud_api_url = $"http://127.0.0.1:{_servers.StubPort}",
                cloud_key = "key-1",
                synology_host = $"127.0.0.1:{_servers.StubPort}"
            };
            config.SetPassword(password);
            Assert.True(config.Save());
        }

        [Theory]
        [InlineData("webdav")]
        [InlineData("cloud")]
        [InlineData("synology")]
        public async Task TwoDevicesShareOneHistory(string mode)
        {
            SaveConfig(mode, "secret");
            var deviceA = new ClipboardStore(50);
            deviceA.AddItem("first copy", "A");
            deviceA.AddItem("second copy", "A");
            await new SyncManager(deviceA).SyncAsync();

            var deviceB = new ClipboardStore(50);
            await new SyncManager(deviceB).SyncAsync();

            // B downloads A's upload into its empty store and keeps A's order, since "second copy"
            // has the newer Timestamp.
            Assert.Equal(new[] { "second copy", "first copy" }, deviceB.GetItems().Select(i => i.Text));
        }

        [Theory]
        [InlineData("webdav")]
        [InlineData("synology")]
        public async Task ARefusedLoginFailsTheSync(string mode)
        {
            SaveConfig(mode, "wrong");
            // Any exception passes, whichever provider call raises it.
            await Assert.ThrowsAnyAsync<Exception>(() => new SyncManager(new ClipboardStore(50)).SyncAsync());
        }

        [Fact]
        public async Task AnExpiredSynologySessionFailsOneSyncThenLogsInAgain()
        {
            SaveConfig("synology", "secret");
            var deviceA = new ClipboardStore(50);
            deviceA.AddItem("from A", "A");
            var managerA = new SyncManager(deviceA);
            await managerA.SyncAsync();
            await Task.Delay(3000); // the stub ends a session after 2 idle seconds

            var deviceB = new ClipboardStore(50);
            deviceB.AddItem("from B", "B");
            await new SyncManager(deviceB).SyncAsync();

            // A's sid has run out: that sync must fail, not upload A's history over B's
            await Assert.ThrowsAnyAsync<Exception>(managerA.SyncAsync);
            // The retry is expected to log in again and merge B's upload into A.
            await managerA.SyncAsync();
            Assert.Contains("from B", deviceA.GetItems().Select(i => i.Text));

            // Leave the NAS's sync file empty for the other tests
            await new SynologySyncProvider($"127.0.0.1:{_servers.StubPort}", "alice", "secret").UploadAsync(new ClipboardStore(50).ToJson());
        }
    }
}
