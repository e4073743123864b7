using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AlveNix.UI.Agent.Droid;
using AlveNix.ViewModels.Agent;
using DorlaRix.Backend;
using DorlaRixBackend.Portable;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;
using Com.Urbanairship;
using Xunit;
using ZXing.Mobile;

namespace AlveNix.Tests
{
    /// <summary>
    /// The agent as the app starts it: its Setup, the launcher, and each activity it starts
    /// (kept in Started); settings start unenrolled, admin off and no push token.
    /// </summary>
    public partial class AgentViewModelTests : IClassFixture<ServerFixture>
    {
        private const string Profile = "6f1c2b0e-3d4a-4b5c-9d8e-7f6a5b4c3d2e";
        private const string Json = "{\"account.name\":\"Acme\",\"account.uid\":\"acc-1\",\"profile.name\":\"Phones\",\"profile.uid\":\"" + Profile
            + "\",\"ws.address\":\"http://127.0.0.1:5000/ws\",\"mdm.url\":\"http://127.0.0.1/mdm\",\"cc.address\":\"127.0.0.1 : 4443\"}";

        private static readonly List<Activity> Started = new List<Activity>();
        private static readonly List<string> SystemScreens = new List<string>();
        private static readonly Application App = new Application();

        static AgentViewModelTests()
        {
            TestHost.Init();
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(App).EnsureInitialized();
            // No UI thread here: main-thread work runs where it is asked for.
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxMainThreadDispatcher());
            AndroidHost.StartActivityHandler = intent =>
            {
                if (intent.ComponentType == null)
                {
                    SystemScreens.Add(intent.Action);
                    return;
                }
                Started.Add(AndroidHost.LaunchActivity(intent.ComponentType, intent));
            };
            AndroidHost.RegisterReceiver(typeof(PushReceiver));
            AndroidHost.RegisterReceiver(typeof(MdmReceiver));
        }

        public AgentViewModelTests(ServerFixture fixture)
        {
            server = fixture.Host;
            var settings = Settings;
            settings.AccountUID = settings.ProfileUID = settings.ControlChannelDNS = settings.PushToken = string.Empty;
            Dpm.SetAdminActive(MdmComponent, false);
            ((ExternalConnectedDependencyService)Mvx.Resolve<IExternalConnectedDependency>()).SetPushActivated(false);
            // The app closes between tests: its last activity finishing deactivates it.
            Started.ForEach(activity => activity.Finish());
            Started.Clear();
        }

        private static ISettings Settings => Mvx.Resolve<ISettings>();

        private static DevicePolicyManager Dpm => (DevicePolicyManager)App.GetSystemService(Context.DevicePolicyService);

        private static ComponentName MdmComponent => new ComponentName(App, Java.Lang.Class.FromType(typeof(MdmReceiver)));

        private static HomeView StartHome()
        {
            AndroidHost.LaunchActivity(typeof(SplashScreen), new Intent());
            return Assert.IsType<HomeView>(Started.Last());
        }

        private static View ViewOf(Activity activity, int id) => activity.FindViewById(id);

        [Fact]
        public void EnroleStoresTheEnrolmentSavesItAndRaisesIsEnroled()
        {
            var service = Mvx.Resolve<IEnrolementService>();
            var raised = new List<string>();
            service.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            service.Enrole(Json, false).Wait();

            Assert.Equal(new[] { "IsEnroled" }, raised);
            Assert.True(service.IsEnroled);
            var uid = new DeviceUidCreator(Mvx.Resolve<IPlatformInformation>()).Generate(new Guid(Profile));
            Assert.NotEqual(uid, new DeviceUidCreator(Mvx.Resolve<IPlatformInformation>()).Generate(Guid.NewGuid()));
            foreach (var settings in new[] { Settings, new SettingsService(new DatabaseService()) })
            {
                Assert.Equal(("Acme", "acc-1", "Phones", Profile), (settings.AccountName, settings.AccountUID, settings.ProfileName, settings.ProfileUID));
                Assert.Equal(("http://127.0.0.1:5000/ws", "http://127.0.0.1/mdm"), (settings.WebServiceDNS, settings.MdmURL));
                Assert.Equal(("127.0.0.1", 4443, uid), (settings.ControlChannelDNS, settings.Port, settings.DeviceUID));
            }
        }

        [Fact]
        public void EnroleRefusesBadUnsignedAndUntrustedData()
        {
            var service = Mvx.Resolve<IEnrolementService>();
            string Refusal(string data, bool signed) => Assert.Throws<ApplicationException>(() => service.Enrole(data, signed).GetAwaiter().GetResult()).Message;

            Assert.Equal("The enrolment data is not valid.", Refusal("{ not json", false));
            Assert.Equal("The enrolment data could not be read.", Refusal(Json, true));
            var signature = Convert.ToBase64String(Enumerable.Range(0, 256).Select(i => (byte)(i * 7 + 1)).ToArray());
            Assert.Equal("The enrolment data cannot be trusted.", Refusal(signature + "\n" + Json, true));
            Assert.False(service.IsEnroled);
        }

        [Fact]
        public void HomeShowsStatusAndProgressAcrossEnrolmentConnectionAndAudit()
        {
            var home = StartHome();
            var status = (TextView)ViewOf(home, Resource.Id.status);
            var progress = ViewOf(home, Resource.Id.homeProgress);
            Assert.Equal(("Connecting", ViewStates.Gone), (status.Text, progress.Visibility));
            Assert.Equal(ViewStates.Visible, ViewOf(home, Resource.Id.notEnroled).Visibility);

            Mvx.Resolve<IEnrolementService>().Enrole(Json, false).Wait();
            Assert.Equal(ViewStates.Gone, ViewOf(home, Resource.Id.notEnroled).Visibility);
            Assert.Equal(("acc-1", Profile), (((TextView)ViewOf(home, Resource.Id.account)).Text, ((TextView)ViewOf(home, Resource.Id.profile)).Text));
            Assert.Equal(("Connecting", ViewStates.Visible), (status.Text, progress.Visibility));
            Enrol();

            App.SendBroadcast(new Intent(App, typeof(MdmReceiver)).SetAction(DeviceAdminReceiver.ActionDeviceAdminEnabled));
            Assert.Equal("Connecting", status.Text);
            App.SendBroadcast(new Intent(App, typeof(PushReceiver)).SetAction("com.urbanairship.push.CHANNEL_UPDATED")
                .PutExtra("com.urbanairship.push.EXTRA_CHANNEL_ID", "channel-1"));
            Assert.True(AndroidHost.WaitForServices(10000));
            Assert.Equal(("Connected", ViewStates.Gone, ViewStates.Visible), (status.Text, progress.Visibility, ViewOf(home, Resource.Id.connected).Visibility));
            Assert.Equal("channel-1", Settings.PushToken);

            var hub = Mvx.Resolve<IMvxMessenger>();
            hub.Publish(new CoreOptionStatusMessage<bool>(this, CoreStatusType.AgentAuditStateChanged, true));
            Assert.Equal(("Auditing", ViewStates.Visible), (status.Text, progress.Visibility));
            hub.Publish(new CoreOptionStatusMessage<bool>(this, CoreStatusType.AgentAuditStateChanged, false));
            Assert.Equal(("Connected", ViewStates.Gone), (status.Text, progress.Visibility));
        }

        [Fact]
        public void AccountShowsJoinWhenNotEnroledAndInfoWhenEnroled()
        {
            var home = StartHome();
            ViewOf(home, Resource.Id.accountButton).PerformClick();
            Assert.IsType<AccountJoinVM>(Assert.IsType<AccountJoinView>(Started.Last()).ViewModel);

            Mvx.Resolve<IEnrolementService>().Enrole(Json, false).Wait();
            ViewOf(home, Resource.Id.accountButton).PerformClick();
            var info = Assert.IsType<AccountInfoView>(Started.Last());
            Assert.IsType<AccountInfoVM>(info.ViewModel);
            Assert.Equal("Acme", ((TextView)ViewOf(info, Resource.Id.accountName)).Text);
        }
    
        [Fact]
        public void StartSetsUpTakesOffPushAndStoresItsChannel()
        {
            new UrbanAirshipApplication().OnCreate();
            Assert.True(AndroidHost.WaitForServices(10000));
            Assert.Equal(UAirship.Shared().PushManager.ChannelId, Settings.PushToken);
            Assert.True(UAirship.Shared().PushManager.PushEnabled);
        }

        [Fact]
        public void AboutShowsItsLinksWithoutUnderline()
        {
            ViewOf(StartHome(), Resource.Id.aboutButton).PerformClick();
            var text = (ISpannable)((TextView)ViewOf(Assert.IsType<AboutView>(Started.Last()), Resource.Id.aboutWebText)).TextFormatted;
            var links = text.GetSpans(0, text.Length(), Java.Lang.Class.FromType(typeof(URLSpan))).Cast<URLSpan>().ToList();
            Assert.Equal(2, links.Count);
            Assert.All(links, link => { var paint = new TextPaint(); link.UpdateDrawState(paint); Assert.False(paint.UnderlineText); });
        }

        [Fact]
        public void ScanDoesNothingWithoutACodeAndRefusesUnsignedData()
        {
            ViewOf(StartHome(), Resource.Id.accountButton).PerformClick();
            var join = Assert.IsType<AccountJoinView>(Started.Last());
            MobileBarcodeScanner.InFrontOfCamera = null;
            ViewOf(join, Resource.Id.buttonScanDefaultView).PerformClick();
            Assert.False(join.IsFinishing);

            MobileBarcodeScanner.InFrontOfCamera = Json;
            ViewOf(join, Resource.Id.buttonScanDefaultView).PerformClick();
            Assert.Equal("Device enrolment cannot continue. 'The enrolment data could not be read.'", Toast.LastText);
            Assert.False(Settings.Valid);
            MobileBarcodeScanner.InFrontOfCamera = null;
        }

        [Fact]
        public void ImportRefusesAnUnsignedFileAndKeepsItsProgressWithoutOne()
        {
            var file = Path.Combine(TestHost.Home, "enrolment.mdm");
            File.WriteAllText(file, Json);
            var import = AndroidHost.LaunchActivity(typeof(MdmFileImportView), new Intent(Intent.ActionView).SetData(Android.Net.Uri.FromFile(file)));
            Started.Add(import);
            var progress = ViewOf(import, Resource.Id.progress);
            Assert.True(SpinWait.SpinUntil(() => progress.Visibility == ViewStates.Gone, 10000));
            Assert.Equal("Device enrolment cannot continue. 'The enrolment data could not be read.'", Toast.LastText);
            Assert.False(Settings.Valid);

            var empty = AndroidHost.LaunchActivity(typeof(MdmFileImportView), new Intent(Intent.ActionView));
            Started.Add(empty);
            Assert.Equal(ViewStates.Visible, ViewOf(empty, Resource.Id.progress).Visibility);
        }

        [Fact]
        public void DeviceAdminOnAndOffAreShownOnHome()
        {
            Settings.PushToken = "channel-1";
            var connected = ViewOf(StartHome(), Resource.Id.connected);
            Assert.Equal(ViewStates.Gone, connected.Visibility);
            App.SendBroadcast(new Intent(DeviceAdminReceiver.ActionDeviceAdminEnabled));
            Assert.Equal(ViewStates.Visible, connected.Visibility);
            App.SendBroadcast(new Intent(App, typeof(MdmReceiver)).SetAction(DeviceAdminReceiver.ActionDeviceAdminDisabled));
            Assert.Equal(ViewStates.Gone, connected.Visibility);
        }
    }
}
