/*
 * Tests sign-in through UAC and plugin update notices against a CloudServer.Server on loopback,
 * serving the sample-data folder. startServer chooses a free port, starts the server and points
 * the "Server address" setting at it. Each test clears the address again, so later code does not
 * reach a server that has stopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ODIF;
using Xunit;

namespace DorbeZa.Tests
{
    /// <summary>
    /// Runs against the server stand-in (stubs/CloudServer) on a free loopback port with its
    /// sample data, with "Server address" pointing at it.
    /// </summary>
    public class ServerTests
    {
        private static CloudServer.Server startServer()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped right away so the
            // server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            CloudServer.Server server = new CloudServer.Server(port, Path.Combine(AppContext.BaseDirectory, "sample-data"));
            server.Start();
            setServerAddress("http://127.0.0.1:" + port);
            return server;
        }

        private static void setServerAddress(string address)
        {
            Global.Settings.setSetting(address, "Advanced settings", "Server address");
        }

        [Fact]
        public void SignInThroughTheServerAndNoPaidLevelFromStoredCredentialsOffline()
        {
            // UAC is static, so any earlier session is ended first.
            UAC.Logout();
            bool signedIn = false;
            UAC.LoggedIn += (s, e) => signedIn = true;
            string password, hash;
            using (startServer())
            {
                // A wrong password returns InvalidPass, leaves the level at Guest and does not
                // raise LoggedIn.
                Assert.Equal(AuthenticationResponse.InvalidPass, UAC.Login("sample", "wrong"));
                Assert.Equal(UserLevel.Guest, UAC.HighestUserLevel());
                Assert.False(signedIn);

                Assert.Equal(AuthenticationResponse.Success, UAC.Login("sample", "sample password"));
                Assert.Equal(UserLevel.Registered, UAC.HighestUserLevel());
                Assert.True(signedIn);
                // The stored credentials are captured while signed in, for reuse after the server
                // is disposed.
                password = UAC.EncryptedPassword();
                hash = UAC.Hash();
                UAC.Logout();
            }

            // With the server stopped, stored credentials report ServerError without Success, and
            // the level stays Guest.
            AuthenticationResponse offline = UAC.AuthenticateStoredCredentials("sample", password, hash);
            setServerAddress("");

            Assert.True(offline.HasFlag(AuthenticationResponse.ServerError));
            Assert.False(offline.HasFlag(AuthenticationResponse.Success));
            Assert.Equal(UserLevel.Guest, UAC.HighestUserLevel());
        }

        [Fact]
        public void APluginWithAnIdGetsItsServerInfoAndAnUpdateNotice()
        {
            TestEnvironment.InstallTestPlugins();
            string folder = Path.Combine(Global.PluginsDirectory, "Updatable");
            Directory.CreateDirectory(folder);
            // A separate folder holds the assembly whose PluginInfo carries PluginID 3, so the
            // loader finds it next to the test plugins.
            File.Copy(typeof(UpdatablePlugin.UpdatablePlugin).Assembly.Location, Path.Combine(folder, "UpdatablePlugin.dll"), true);
            using (ManualResetEventSlim noticed = new ManualResetEventSlim())
            using (startServer())
            {
                // The notice may come from another thread, so an event is signalled. The filter on
                // server id 3 ignores notices about other plugins.
                EventHandler onUpdate = (s, e) => { if (s is PluginContainer p && p.PluginServerID == 3) noticed.Set(); };
                Global.UpdateAvailable += onUpdate;
                try
                {
                    Global.LoadPlugins(true);
                    Assert.True(noticed.Wait(TimeSpan.FromSeconds(20)));
                }
                finally
                {
                    // Unsubscribing, clearing the address and deleting the folder keep later loads
                    // from finding this plugin or server.
                    Global.UpdateAvailable -= onUpdate;
                    setServerAddress("");
                    Directory.Delete(folder, true);
                }
            }

            PluginContainer updatable = Global.Plugins.Single(p => p.PluginServerID == 3);
            // The server release "1.2" is newer than the plugin's "1.0", so UpdateAvailable is
            // true.
            Assert.Equal("1.2", updatable.PluginServerInfo.release);
            Assert.Equal("Sample pad", updatable.PluginServerInfo.file_title);
            Assert.True(updatable.UpdateAvailable);
        }
    }
}
