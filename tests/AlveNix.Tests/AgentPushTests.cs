using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net.Wifi;
using Android.Runtime;
using AlveNix.UI.Agent.Droid;
using Com.Urbanairship;
using DorlaRix.Backend;
using DorlaRixBackend.Portable;
using MvvmCross.Core.Platform;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Server;
using Xamarin.UrbanAirship.Push;
using Xunit;

namespace AlveNix.Tests
{
    // The agent's account update, push commands, push policy and location, against the stand-in server.
    public partial class AgentViewModelTests
    {
        private const string Account = "6e2f9b14-8c3a-4d71-a5e0-2b9c7d4f1a36";
        private readonly ServerHost server;

        private Dictionary<string, object> Policy => Dpm.Policies[typeof(MdmReceiver).FullName];

        // A settings database that holds an enrolment, as enrolment would have left it.
        private void Enrol()
        {
            var settings = Settings;
            settings.AccountUID = Account;
            settings.ProfileUID = Profile;
            settings.DeviceUID = "device-1";
            settings.ControlChannelDNS = "127.0.0.1";
            settings.Port = server.Ports["cc-port"];
            settings.WebServiceDNS = server.WebServiceAddress;
            settings.Save().Wait();
        }

        private static void Receive(Intent intent)
        {
            App.SendBroadcast(intent);
            Assert.True(AndroidHost.WaitForServices(30000));
        }

        private static void Push(string json) => Receive(new Intent(PushManager.ActionPushReceived).PutExtra(PushManager.ExtraPushMessage, new PushMessage(json)));

        [Fact]
        public void ChannelUpdateStoresTheTokenAndUpdatesTheAccount()
        {
            Enrol();
            var seen = new List<string>();
            var hub = Mvx.Resolve<IMvxMessenger>();
            var audit = hub.Subscribe<CoreOptionStatusMessage<bool>>(m => seen.Add("audit " + m.Option));
            var comms = hub.Subscribe<CoreStatusMessage>(m => { if (m.CoreStatus == CoreStatusType.CommunicationsStateChanged) seen.Add("comms"); });

            Receive(new Intent(App, typeof(PushReceiver)).SetAction("com.urbanairship.push.CHANNEL_UPDATED").PutExtra("com.urbanairship.push.EXTRA_CHANNEL_ID", "channel-2"));

            Assert.Equal("channel-2", Settings.PushToken);
            Assert.Equal(new[] { "comms", "audit True", "audit False", "comms" }, seen);
            Assert.False(Mvx.Resolve<ICsConnection>().IsConnected);
            lock (server.State)
            {
                Assert.Equal(("device-1", "channel-2"), ((string)server.State.logins.Last()["deviceuid"], (string)server.State.logins.Last()["pushtoken"]));
                Assert.Equal("Android", server.State.audits.Last()["osname"]);
            }
        }

        [Fact]
        public void PushCommandsLockUnlockAuditEraseAndAskForAPasscode()
        {
            Enrol();
            var lifetime = new List<MvxLifetimeEvent>();
            Mvx.Resolve<IMvxLifetime>().LifetimeChanged += (sender, e) => lifetime.Add(e.LifetimeEvent);
            StartHome().Finish();
            Assert.Equal(new[] { MvxLifetimeEvent.Deactivated }, lifetime);
            Dpm.Calls.Clear();
            int audits = server.State.audits.Count;
            Push("{\"csmdm\":{\"execute\":{\"action\":[{\"name\":\"DeviceLock\"},{\"name\":\"UnlockDevice\"},{\"name\":\"FullAudit\"},{\"name\":\"EraseDevice\"},{\"name\":\"PasscodePolicy\"}]}}}");

            Assert.Equal(new[] { "LockNow", "ResetPassword length 0 None accepted", "LockNow", "WipeData ExternalStorage" }, Dpm.Calls);
            Assert.Equal(audits + 1, server.State.audits.Count);
            Assert.Equal((4, (object)Android.App.Admin.PasswordQuality.SomethingSimple), ((int)Policy["PasswordMinimumLength"], Policy["PasswordQuality"]));
            Assert.Equal(Android.App.Admin.DevicePolicyManager.ActionSetNewPassword, SystemScreens.Last());
        }

        [Fact]
        public void PushPolicySetsEachValueAndDisabledResetsTheDefaults()
        {
            SystemScreens.Clear();
            Push("{\"csmdm\":{\"execute\":{\"policy\":{\"enabled\":true,\"allowCamera\":false,\"passcodePolicy\":{\"maximumPasscodeAge\":30,\"autoLock\":5,\"passcodeHistory\":3,"
                + "\"maximumNumberOfFailedAttempts\":6,\"requireAlphanumericValue\":true,\"minimumPasscodeLength\":6,\"minimumNumberOfComplexCharacters\":2},"
                + "\"wifiSettings\":[{\"ssidStr\":\"Office\",\"encryptionType\":\"WPA2\",\"encryptionPassword\":\"secret\"}]}}}}");

            Assert.Equal(true, Policy["CameraDisabled"]);
            Assert.InRange((long)Policy["PasswordExpirationTimeout"], 2591990000L, 2592000000L);
            Assert.Equal(300000L, Policy["MaximumTimeToLock"]);
            Assert.Equal((3, 6, 1, 6, 2), ((int)Policy["PasswordHistoryLength"], (int)Policy["MaximumFailedPasswordsForWipe"], (int)Policy["PasswordMinimumNumeric"], (int)Policy["PasswordMinimumLength"], (int)Policy["PasswordMinimumNonLetter"]));
            Assert.Equal(Android.App.Admin.PasswordQuality.Complex, Policy["PasswordQuality"]);
            var wifi = ((WifiManager)App.GetSystemService(Context.WifiService)).ConfiguredNetworks.Last();
            Assert.Equal(("Office", "secret"), (wifi.Ssid, wifi.PreSharedKey));
            Assert.Equal(new[] { Android.App.Admin.DevicePolicyManager.ActionSetNewPassword }, SystemScreens);

            Push("{\"csmdm\":{\"execute\":{\"policy\":{\"enabled\":false}}}}");
            Assert.Equal((false, 0, 0), ((bool)Policy["CameraDisabled"], (int)Policy["MaximumFailedPasswordsForWipe"], (int)Policy["PasswordMinimumLength"]));
            Assert.Equal(Android.App.Admin.PasswordQuality.Unspecified, Policy["PasswordQuality"]);

            // An alphanumeric passcode stays required beside a length; clearing length and complexity leaves no requirement.
            const string passcode = "{{\"csmdm\":{{\"execute\":{{\"policy\":{{\"enabled\":true,\"allowCamera\":true,\"passcodePolicy\":{{\"requireAlphanumericValue\":{0},\"minimumPasscodeLength\":{1},\"minimumNumberOfComplexCharacters\":0}}}}}}}}}}";
            Push(string.Format(passcode, "true", 6));
            Assert.Equal(Android.App.Admin.PasswordQuality.Alphanumeric, Policy["PasswordQuality"]);
            Push(string.Format(passcode, "false", 0));
            Assert.Equal(Android.App.Admin.PasswordQuality.Unspecified, Policy["PasswordQuality"]);
        }

        [Fact]
        public void LocationIsSentWithTheDeviceUidOnlyWhenEnroled()
        {
            var location = new Android.Locations.Location("gps") { Latitude = 51.5, Longitude = -0.12 };
            Receive(new Intent(App, typeof(PushReceiver)).SetAction(PushReceiver.LOCATION_INTENT).PutExtra("location", location));
            Enrol();
            location.Latitude = 48.85;
            Receive(new Intent(App, typeof(PushReceiver)).SetAction(PushReceiver.LOCATION_INTENT).PutExtra("location", location));

            // The service returns once the location is sent.
            lock (server.State)
            {
                var sent = Assert.Single(server.State.locations);
                Assert.Equal(("device-1", 48.85, -0.12), (sent.deviceUid, sent.latitude, sent.longitude));
            }
        }

        [Fact]
        public void ControlConnectionFailsWithoutAResponseAndOnALoginFault()
        {
            Enrol();
            var connection = (AgentConnection)Mvx.Resolve<ICsConnection>();
            var silent = new TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            var accepted = Task.Run(() =>
            {
                using (var client = silent.AcceptTcpClient())
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "certs", "localhost.crt"), Path.Combine(AppContext.BaseDirectory, "certs", "localhost.key")));
                }
            });
            Settings.Port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
            Assert.ThrowsAny<Exception>(() => connection.Connect().GetAwaiter().GetResult());
            Assert.False(connection.IsConnected || connection.IsConnecting);
            Assert.NotNull(connection.Error);
            accepted.Wait();
            silent.Stop();

            Settings.Port = server.Ports["cc-port"];
            Settings.AccountUID = "not-an-account";
            var fault = Assert.ThrowsAny<Exception>(() => connection.Connect().GetAwaiter().GetResult());
            Assert.Equal("login failed:unknown account", fault.Message);
            Assert.Equal(fault.Message, connection.Error);
            Assert.False(connection.IsConnected);
        }
    }
}
