using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorlaRix.Backend;
using DorlaRixBackend.Portable;
using MvvmCross.Platform;
using Server;
using SQLite;
using Xunit;

namespace AlveNix.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public readonly ServerHost Host = Server.Program.Start(new[] { "--ws-port", "0", "--api-port", "0" });

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    // The login session a caller of the library hands in.
    internal class TestSession : ILoginSession
    {
        public TestSession(string id) { Id = id; }
        public string Id { get; private set; }
        public string ClientId { get { return null; } }
        public bool LoggedIn { get; private set; }
        public string UserName { get; private set; }
        public string FirstName { get { return null; } }
        public string LastName { get { return null; } }
        public bool NeedsOTPPassword { get { return true; } }
        public Task Login(string userName, string password) { UserName = userName; LoggedIn = true; return Task.CompletedTask; }
        public void Logout() { LoggedIn = false; }
        public bool HasPermission(string permissionName) { return permissionName == "alerts"; }
        public Task<bool> OTPAuth(string otp, string userSessionId) { return Task.FromResult(otp == "123456" && userSessionId == Id); }
    }

    public class BackendJobsTests : IClassFixture<ServerFixture>
    {
        private const string SessionId = "5b0e7c1a-3f2d-4e8b-9a61-0c7d2f4e8a13";
        private readonly ServerHost host;
        private TestSession session;
        private SettingsService settings;

        public BackendJobsTests(ServerFixture fixture)
        {
            TestHost.Init();
            host = fixture.Host;
        }

        // What the program does: registers the services and hands in its session; the UI thread's context is installed.
        private BackendService Backend(string sessionId = SessionId, bool login = true)
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var database = new DatabaseService();
            session = new TestSession(sessionId);
            settings = new SettingsService(database) { WebServiceDNS = host.WebServiceAddress, GetApiserver = host.ApiServer, StatusFiresDeviceType = "ios" };
            Mvx.RegisterSingleton<IDatabase>(database);
            Mvx.RegisterSingleton<ISettings>(settings);
            Mvx.RegisterSingleton<ILoginSession>(session);
            var backend = new BackendService(session, settings);
            if (login)
            {
                backend.Login("user", "pw").Wait();
            }

            return backend;
        }

        private static string Names(IEnumerable<IProfile> profiles)
        {
            return string.Join("; ", profiles.Select(p => p.Name + ": " + string.Join(",", p.Select(d => d.Id))));
        }

        [Fact]
        public void LoginValidateTotpPermissionAndLogoutGoThroughTheSession()
        {
            var backend = Backend(login: false);
            Assert.Equal("You need to login first.", Record.Exception(() => { backend.ValidateTOTP("123456"); }).Message);
            backend.Login("user", "pw").Wait();
            Assert.Equal("user", backend.Session.UserName);
            Assert.True(backend.ValidateTOTP("123456").Result);
            Assert.False(backend.ValidateTOTP("000000").Result);
            Assert.True(backend.HasPermission("alerts"));
            Assert.False(backend.HasPermission("admin"));
            backend.Logout();
            Assert.False(session.LoggedIn);
            Assert.ThrowsAny<Exception>(() => backend.FindDevicesAsync(null, true).Wait());
        }

        [Fact]
        public void ProfileListHoldsEveryDeviceOnlineFirstAndARefusedSessionGivesNone()
        {
            var profiles = Backend().FindDevicesAsync(null, true).Result;
            Assert.Equal("Head Office: 1001,1002,1003; Branch: 2001,2003,2002", Names(profiles));
            Assert.Empty(Backend("not-a-session").FindDevicesAsync(null, true).Result);
        }

        [Fact]
        public void SearchFiltersOnlineAndCachesOrMergesOneFoundDevice()
        {
            Backend();
            var store = Mvx.IocConstruct<DataStore>();
            Assert.Equal("Head Office: 1001; Branch: 2001", Names(store.DevicesAsync("desk", true).Result));
            Assert.Null(store.Find(2002));
            Assert.Equal("Branch: 2002", Names(store.DevicesAsync("BR-POS", false).Result));
            Assert.Equal(2002, store.Find(2002).Id);
            store.DevicesAsync("HO-", false).Wait();
            Assert.Null(store.Find(1002));
            Assert.Equal(1001, store.Find(1001).Id);

            store.FilteredOnline = true;
            Assert.Equal("Head Office: 1001,1002; Branch: 2001", Names(store.DevicesAsync("-0", true).Result));
        }

        [Fact]
        public void StoredDevicesAreFoundByIdSessionAndProfileAndOnlyTheNewestFiveKept()
        {
            var backend = Backend();
            var devices = backend.FindDevicesAsync(null, true).Result.SelectMany(p => p).ToList();
            foreach (IDevice device in devices)
            {
                backend.Store(device);
                backend.Store(devices[1]);
            }

            Assert.Equal("Branch: 2002,2003,2001; Head Office: 1003,1002", Names(backend.GetRecentlyUsedDevices()));
            Assert.Same(devices[1], backend.GetDevice(1002));
            Assert.Same(devices[1], backend.GetDevice(devices[1].Session));
            Assert.Equal("Head Office", backend.GetProfile(devices[1]).Name);
            Assert.Null(backend.GetProfile(devices[0]));
            Assert.Same(devices[0], backend.GetDevice(1001));
            Assert.Null(backend.GetDevice(devices[0].Session));
        }

        [Fact]
        public void AlertsAreStoredReadMarkedServedLocallyUpdatedAndResolved()
        {
            var db = (SQLiteAsyncConnection)new DatabaseService().Connection.NativeHandle;
            db.DeleteAllAsync<Alert>().Wait();
            var backend = Backend();
            backend.FindDevicesAsync(null, true).Wait();

            var alerts = backend.GetAlertsAsync(null, false).Result.ToList();
            Assert.Equal(new[] { "alert-2001-service", "alert-1001-cpu", "alert-1001-disk" }, alerts.Select(a => a.Uid));
            Assert.Equal(3, db.Table<Alert>().CountAsync().Result);
            Assert.Equal("alert-1001-cpu", backend.GetAlert("alert-1001-cpu").Uid);
            Assert.Equal(2, backend.GetAlertsUnreadCount(backend.GetDevice(1001)).Result);
            var alert = (Alert)alerts[1];
            alert.Read = true;
            Assert.True(backend.UpdateAlertAsync(alert).Result);
            Assert.Equal(2, backend.GetAlertsUnreadCount(null).Result);
            Assert.Equal(1, backend.GetAlertsUnreadCount(backend.GetDevice(1001)).Result);

            lock (host.State)
            {
                host.State.alerts.Add(new StoredAlert { uid = "alert-2002-new", deviceId = 2002, triggered = new DateTime(2024, 5, 4) });
                host.State.alerts.First(a => a.uid == "alert-2001-service").resolved = true;
            }

            Assert.Equal(3, backend.GetAlertsAsync(null, false).Result.Count());
            Assert.Equal(new[] { "alert-2002-new", "alert-2001-service", "alert-1001-cpu", "alert-1001-disk" }, backend.GetAlertsAsync(null, true).Result.Select(a => a.Uid));
            Assert.Equal(new[] { "alert-2002-new" }, backend.GetAlertsAsync(backend.GetDevice(2002), true).Result.Select(a => a.Uid));

            backend.UpdateResolvedAlerts().Wait();
            Assert.Equal(new[] { "alert-2001-service" }, db.Table<Alert>().Where(a => a.Resolved).ToListAsync().Result.Select(a => a.Uid));
            Assert.Equal(0, backend.GetAlertsUnreadCount(backend.GetDevice(2001)).Result);
        }

        [Fact]
        public void QuickComponentsAreSortedWithTypedInputsAndAQuickJobReachesTheServer()
        {
            var backend = Backend();
            var components = backend.GetQuickComponents().Result.ToList();
            Assert.Equal(new[] { "Clear temporary files", "Restart device" }, components.Select(c => c.ComponentName));
            var restart = backend.GetQuickComponent("component-restart");
            Assert.Same(components[1], restart);
            var inputs = restart.InputVariables.ToList();
            Assert.Equal(new[] { "force", "when", "message" }, inputs.Select(v => v.Name));
            Assert.False(((SoftwareJobComponentValue<bool>)inputs[0]).Value);
            Assert.Equal(new DateTime(2024, 6, 1, 22, 0, 0), ((SoftwareJobComponentValue<DateTime>)inputs[1]).Value);
            Assert.Equal("Restarting for maintenance", ((SoftwareJobComponentValue<string>)inputs[2]).Value);

            backend.FindDevicesAsync(null, true).Wait();
            ((Device)backend.GetDevice(1003)).RunQuickJob(restart.Id, new Dictionary<string, string> { { "message", "now" } }).Wait();
            lock (host.State)
            {
                QuickJob job = host.State.quickJobs.Last();
                Assert.Equal("component-restart 1003 message=now", job.componentUid + " " + job.deviceId + " " + string.Join(",", job.variables.Select(v => v.name + "=" + v.value)));
            }
        }

        [Fact]
        public void ToggleFavouriteFlipsItOnTheServerAndIsFavouriteFollows()
        {
            var backend = Backend();
            backend.FindDevicesAsync(null, true).Wait();
            var device = (Device)backend.GetDevice(2001);
            foreach (bool expected in new[] { true, false })
            {
                device.ToggleFavouriteStatus();
                for (int i = 0; i < 200 && device.IsFavourite != expected; i++)
                {
                    Thread.Sleep(25);
                }

                Assert.Equal(expected, device.IsFavourite);
                lock (host.State)
                {
                    Assert.Equal(expected, host.State.profiles.Single(p => p.uid == "profile-branch").favourites.Any(d => d.id == 2001));
                }
            }
        }

        [Fact]
        public void PushTokenIsRegisteredWithTheApiServer()
        {
            Backend();
            new PushNotificationService(settings).ReceiveTokenAsync(true, "q+8/AQ==").Wait();
            lock (host.State)
            {
                var registration = host.State.pushRegistrations.Last();
                Assert.Equal("ios True q+8/AQ==", registration["os"] + " " + registration["ok"] + " " + registration["token"]);
            }
        }
    }
}
