using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Agent;
using DorlaRix.Backend;
using DorlaRixBackend.Portable;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Server;
using Xunit;

namespace AlveNix.Tests
{
    /// <summary>
    /// The device jobs through BackendService and Device, against the stand-in server (web service,
    /// tunnel and stand-in devices) started here.
    /// </summary>
    public class DeviceJobsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerHost host;

        public DeviceJobsTests(ServerFixture far)
        {
            TestHost.Init();
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            host = far.Host;
        }

        private static IDevice Find(ServerHost server, long id)
        {
            var console = new TestSession(server.State.sessions[0]);
            var settings = new SettingsService(new DatabaseService()) { WebServiceDNS = server.WebServiceAddress };
            Mvx.RegisterSingleton<ILoginSession>(console);
            Mvx.RegisterSingleton<ISettings>(settings);
            Mvx.RegisterSingleton<IDatabase>(new DatabaseService());
            var backend = new BackendService(console, settings);
            backend.Login("tester", "secret").Wait();
            return backend.FindDevicesAsync(string.Empty, true).GetAwaiter().GetResult().SelectMany(p => p).Single(d => d.Id == id);
        }

        private static IDevice Connected(ServerHost server, long id)
        {
            IDevice device = Find(server, id);
            device.Connect();
            Assert.True(device.IsConnecting);
            Until(() => !device.IsConnecting);
            Assert.Null(device.Error);
            Assert.True(device.IsConnected);
            return device;
        }

        private static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void ConnectAuditsTheDeviceAndDisconnectIsPublished()
        {
            IDevice device = Connected(host, 1001);
            Assert.Equal("Microsoft Windows 10 Pro", device.OSName);
            Assert.Equal("10.0.19042", ((Device)device).Version);
            Assert.Equal("2", ((Device)device).ServicePack);
            Assert.Equal("64 bit", device.OSArchitecture);
            Assert.Equal("Intel(R) Core(TM) i5-5001CPU @ 3.20GHz", device.Processor);
            Assert.Equal("5 GB", device.Memory);
            Assert.Equal("Stand-in Systems", device.Manufacturer);
            Assert.Equal("SI-1001", device.Model);
            Assert.Equal("SN00001001", device.SerialNumber);
            Assert.Equal("10.0.3.233", device.IpAddress);
            Assert.Equal("5.1.1", device.AgentVersion);

            bool? published = null;
            MvxSubscriptionToken token = Mvx.Resolve<IMvxMessenger>().Subscribe<DeviceOptionMessage<bool>>(m =>
            {
                if (m.Sender == device && m.PropertyChanged == "IsConnected")
                {
                    published = m.Option;
                }
            });
            device.Disconnect();
            Until(() => published == false);
            Assert.False(device.IsConnected);
            GC.KeepAlive(token);

            // A disconnect while the audit runs fails that audit and ends it.
            IDevice interrupted = Find(host, 1001);
            using (Mvx.Resolve<IMvxMessenger>().Subscribe<DeviceOptionMessage<bool>>(m =>
            {
                if (m.Sender == interrupted && m.PropertyChanged == "IsAuditing" && m.Option)
                {
                    interrupted.Disconnect();
                }
            }))
            {
                interrupted.Connect();
                Until(() => interrupted.Error != null && !interrupted.IsConnecting);
            }
            Assert.False(interrupted.IsAuditing);
        }

        [Fact]
        public void FailedConnectSetsError()
        {
            using (ServerHost untrusted = Program.Start(new[] { "--ws-port", "0", "--api-port", "0", "--tunnel-cert", "self-signed" }))
            {
                IDevice device = Find(untrusted, 1001);
                device.Connect();
                Until(() => device.Error != null && !device.IsConnecting);
                Assert.Equal("Device connection failed: the remote device certificate is not valid.", device.Error);

                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                untrusted.State.secureTunnelAddress = "localhost:" + ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
                device.ResetError();
                device.Connect();
                Until(() => device.Error != null && !device.IsConnecting);
                Assert.Contains("refused", device.Error);
                Assert.False(device.IsConnected);
            }
        }

        [Fact]
        public void ShellOutputArrivesAsLinesAndThePingIsAnswered()
        {
            IDevice device = Connected(host, 2001);
            device.WriteShellCommand("hostname").Wait();
            Until(() => device.ShellLines.Contains("BR-DESK-01"));
            device.WriteShellCommand("echo " + string.Join("\r", Enumerable.Range(0, 250))).Wait();
            Until(() => device.ShellLines.LastOrDefault() == "249");
            Assert.Equal(199, device.ShellLines.Count());
            Until(() => host.Tunnel.Devices[Guid.Parse(device.Session)].PingsAnswered > 0);
            device.Disconnect();
        }

        [Fact]
        public void ScreenShotsHaveTheRequestedSizeAndOneLargeCaptureRunsAtATime()
        {
            IDevice device = Connected(host, 1001);
            byte[] small = device.TakeScreenShot().Result;
            Assert.StartsWith("P5 80 60 255\n", Encoding.ASCII.GetString(small, 0, 13));
            Assert.Equal(13 + 80 * 60, small.Length);

            Task<byte[]> large = device.TakeLargeScreenShot();
            Task<byte[]> same = device.LargeScreenShot;
            byte[] image = large.Result;
            Assert.Same(image, same.Result);
            Assert.Equal(15 + 320 * 240, image.Length);
            Until(() => device.ScreenShot == image);
            device.Disconnect();
        }

        [Fact]
        public void TaskManagerListsTheProcessesKillProcessRemoves()
        {
            IDevice device = Connected(host, 1001);
            LiveSummaryResponse summary = device.GetLiveSummary().Result;
            Assert.Equal(13 + 80 * 60, summary.ScreenShot.Length);
            Assert.Contains(summary.TaskManager, p => p.ProcessID == 4);

            TaskManagerResponse before = device.GetTaskManager().Result;
            TaskManagerProcess victim = before.Last();
            Assert.Single(before.CPU);
            device.KillProcess(victim).Wait();
            TaskManagerResponse after = device.GetTaskManager().Result;
            Assert.Null(after[victim.ProcessID]);
            Assert.Equal(before.Count() - 1, after.Count());

            var refused = Assert.Throws<AggregateException>(() => device.KillProcess(victim).Wait());
            Assert.Equal("No process " + victim.ProcessID, Assert.IsType<ApplicationException>(refused.InnerException).Message);
            device.Disconnect();
        }

        [Fact]
        public void VncRelaysLocalClientBytesToTheDeviceAndBack()
        {
            IDevice refusing = Connected(host, 1002);
            Assert.False(refusing.InitializeRemoteVnc().Result);
            Assert.Equal("Remote control refused: privacy is on", refusing.Error);
            refusing.Disconnect();

            IDevice device = Connected(host, 1001);
            Assert.True(device.InitializeRemoteVnc().Result);
            int port = device.CreateRelayChannel();
            device.SignalReady().Wait();
            Task accepted = device.AcceptClientForRelaying();
            using (var viewer = new TcpClient("127.0.0.1", port))
            {
                Assert.True(accepted.Wait(10000));
                NetworkStream stream = viewer.GetStream();
                stream.ReadTimeout = 10000;
                byte[] hello = Encoding.ASCII.GetBytes("RFB 003.008\n");
                stream.Write(hello, 0, hello.Length);
                byte[] answer = new byte[hello.Length];
                for (int read = 0; read < answer.Length;)
                {
                    read += stream.Read(answer, read, answer.Length - read);
                }
                Assert.Equal(hello.Reverse().ToArray(), answer);
            }
            device.Disconnect();
        }
    }
}
