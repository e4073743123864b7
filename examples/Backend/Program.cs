// Example: the console's backend library (DorlaRix.Backend) doing its jobs against the stand-in server.
// Usage: Backend [web service address] [api server host:port] [session id]; defaults match stubs/Server's README and data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorlaRix.Backend;
using DorlaRixBackend.Portable;
using MvvmCross.Core.Platform;
using MvvmCross.Platform;

namespace Backend
{
    // The caller's own login session: the library only asks it for the session id and the checks below.
    internal class ExampleSession : ILoginSession
    {
        public ExampleSession(string id) { Id = id; }
        public string Id { get; private set; }
        public string ClientId { get { return "example"; } }
        public bool LoggedIn { get; private set; }
        public string UserName { get; private set; }
        public string FirstName { get { return UserName; } }
        public string LastName { get { return string.Empty; } }
        public bool NeedsOTPPassword { get { return true; } }
        public Task Login(string userName, string password) { UserName = userName; LoggedIn = true; return Task.CompletedTask; }
        public void Logout() { LoggedIn = false; }
        public bool HasPermission(string permissionName) { return LoggedIn && permissionName.StartsWith("device."); }
        public Task<bool> OTPAuth(string otp, string userSessionId) { return Task.FromResult(otp.Length == 6 && userSessionId == Id); }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string ws = args.Length > 0 ? args[0] : "http://127.0.0.1:5000/ws";
            string api = args.Length > 1 ? args[1] : "127.0.0.1:5001";
            var session = new ExampleSession(args.Length > 2 ? args[2] : "5b0e7c1a-3f2d-4e8b-9a61-0c7d2f4e8a13");

            // Settings and alerts live in csdbv2 in the Personal folder (HOME/Documents here): a scratch one, so each run starts empty.
            string home = Directory.CreateTempSubdirectory("alvenix-example-").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            // The library continues some work on the caller's synchronization context (a UI thread has one).
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Mvx.RegisterSingleton<IMvxLifetime>(new MvxLifetimeMonitor());
            new MvvmCross.Plugins.Messenger.PluginLoader().EnsureLoaded();
            var database = new DatabaseService();
            var settings = new SettingsService(database) { WebServiceDNS = ws, GetApiserver = api, StatusFiresDeviceType = "android" };
            Mvx.RegisterSingleton<IDatabase>(database);
            Mvx.RegisterSingleton<ISettings>(settings);
            Mvx.RegisterSingleton<ILoginSession>(session);
            var backend = new BackendService(session, settings);

            backend.Login("operator", "secret").Wait();
            Console.WriteLine("login: logged in {0}, totp {1}, permission device.run {2}, admin {3}", session.LoggedIn,
                backend.ValidateTOTP("123456").Result, backend.HasPermission("device.run"), backend.HasPermission("admin"));

            List<IProfile> profiles = backend.FindDevicesAsync(null, true).Result.ToList();
            foreach (IProfile profile in profiles)
            {
                Console.WriteLine("profile {0}: {1}", profile.Name, string.Join(", ", profile.Select(d => d.HostName + (d.Online ? " (online)" : ""))));
            }

            var store = Mvx.IocConstruct<DataStore>();
            Console.WriteLine("search \"desk\", cached: " + Names(store.DevicesAsync("desk", true).Result));
            Console.WriteLine("BR-POS-01 cached {0}; found without caching: {1}; now cached {2}", store.Find(2002) != null,
                Names(store.DevicesAsync("BR-POS", false).Result), store.Find(2002) != null);
            store.FilteredOnline = true;
            Console.WriteLine("search \"-0\", online only: " + Names(store.DevicesAsync("-0", true).Result));

            var device = (Device)backend.GetDevice(1002);
            backend.Store(device);
            Console.WriteLine("device 1002 {0}, by session {1}, profile {2}", device.HostName, backend.GetDevice(device.Session).HostName, backend.GetProfile(device).Name);
            foreach (IDevice other in profiles.SelectMany(p => p))
            {
                backend.Store(other);
            }

            Console.WriteLine("recently used: " + Names(backend.GetRecentlyUsedDevices()));

            Console.WriteLine("alerts: " + string.Join(", ", backend.GetAlertsAsync(null, false).Result.Select(a => a.Uid)));
            Console.WriteLine("unread {0}, unread for 1001 {1}", backend.GetAlertsUnreadCount(null).Result, backend.GetAlertsUnreadCount(backend.GetDevice(1001)).Result);
            var alert = (Alert)backend.GetAlertsAsync(backend.GetDevice(1001), false).Result.First();
            alert.Read = true;
            Console.WriteLine("marked {0} read: {1}, unread now {2}", alert.Uid, backend.UpdateAlertAsync(alert).Result, backend.GetAlertsUnreadCount(null).Result);

            // As an operator would on the server: a new alert arrives and one is resolved.
            var admin = new HttpClient { BaseAddress = new Uri(ws.Substring(0, ws.LastIndexOf('/') + 1)) };
            string uid = "alert-2002-" + DateTime.UtcNow.Ticks;
            admin.PostAsync("admin/alert", new StringContent("{\"uid\":\"" + uid + "\",\"deviceId\":2002,\"monitorDescription\":\"Printer offline\",\"triggered\":\"" + DateTime.UtcNow.ToString("o") + "\"}", System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            admin.PostAsync("admin/resolve?uid=alert-2001-service", null).Result.EnsureSuccessStatusCode();
            Console.WriteLine("served locally: " + backend.GetAlertsAsync(null, false).Result.Count());
            Console.WriteLine("updated: " + string.Join(", ", backend.GetAlertsAsync(null, true).Result.Select(a => a.Uid + (a.Read ? " (read)" : ""))));
            backend.UpdateResolvedAlerts().Wait();
            Console.WriteLine("after resolved update: " + string.Join(", ", backend.GetAlertsAsync(null, false).Result.Where(a => a.Resolved).Select(a => a.Uid + " resolved")));

            foreach (ISoftwareJobComponent component in backend.GetQuickComponents().Result)
            {
                Console.WriteLine("component {0} ({1}): {2}", component.ComponentName, component.Id, string.Join(", ", component.InputVariables.Select(v => v.Name + " " + v.GetType().GetGenericArguments()[0].Name + " = " + ((SoftwareJobComponentVariable)v).NewValueAsString())));
            }

            ISoftwareJobComponent restart = backend.GetQuickComponent("component-restart");
            device.RunQuickJob(restart.Id, restart.InputVariables.ToDictionary(v => v.Name, v => ((SoftwareJobComponentVariable)v).NewValueAsString())).Wait();
            bool favourite = device.IsFavourite;
            device.ToggleFavouriteStatus();
            for (int i = 0; i < 100 && device.IsFavourite == favourite; i++)
            {
                Thread.Sleep(50);
            }

            Console.WriteLine("favourite {0} -> {1}", favourite, device.IsFavourite);
            new PushNotificationService(settings).ReceiveTokenAsync(true, Convert.ToBase64String(Guid.NewGuid().ToByteArray())).Wait();
            Console.WriteLine("server recorded: " + admin.GetStringAsync("state").Result);

            // A device through the tunnel: its audit, shell, screenshots, task manager and the VNC relay.
            var remote = (Device)backend.GetDevice(1001);
            remote.Connect();
            while (remote.IsConnecting)
            {
                Thread.Sleep(50);
            }

            Console.WriteLine("connected {0}: {1} {2} {3}, {4}, {5}, serial {6}, agent {7} {8}", remote.IsConnected, remote.OSName, remote.Version,
                remote.OSArchitecture, remote.Processor, remote.Memory, remote.SerialNumber, remote.AgentVersion, remote.Error);
            remote.WriteShellCommand("echo hello").Wait();
            Thread.Sleep(500);
            Console.WriteLine("shell: " + string.Join(" | ", remote.ShellLines));
            Console.WriteLine("screenshots: {0} and {1} bytes", remote.TakeScreenShot().Result.Length, remote.TakeLargeScreenShot().Result.Length);
            var processes = remote.GetTaskManager().Result;
            remote.KillProcess(processes.Last()).Wait();
            Console.WriteLine("processes {0}, after killing {1}: {2}", processes.Count(), processes.Last().ProcessID, remote.GetLiveSummary().Result.TaskManager.Count());
            if (remote.InitializeRemoteVnc().Result)
            {
                int relayPort = remote.CreateRelayChannel();
                remote.SignalReady().Wait();
                var accept = remote.AcceptClientForRelaying();
                using (var viewer = new System.Net.Sockets.TcpClient("127.0.0.1", relayPort))
                {
                    accept.Wait();
                    var hello = System.Text.Encoding.ASCII.GetBytes("RFB 003.008\n");
                    viewer.GetStream().Write(hello, 0, hello.Length);
                    var answer = new byte[hello.Length];
                    int read = viewer.GetStream().Read(answer, 0, answer.Length);
                    Console.WriteLine("relay on port {0}: sent {1} bytes, the device answered {2}", relayPort, hello.Length, read);
                }
            }

            remote.Disconnect();
            Console.WriteLine("disconnected: connected {0}", remote.IsConnected);

            backend.Logout();
            Console.WriteLine("logged out: logged in {0}", session.LoggedIn);
        }

        private static string Names(IEnumerable<IProfile> profiles)
        {
            return string.Join("; ", profiles.Select(p => p.Name + ": " + string.Join(", ", p.Select(d => d.HostName))));
        }
    }
}
