using Android.Content;
using AlveNix.ViewModels.Agent;
using DorlaRix.Backend;
using DorlaRixBackend.Portable;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// MvvmCross start-up for this app: creates App and registers the classes the view models and
    /// the push service resolve.
    /// </summary>
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override MvxApplication CreateApp()
        {
            return new App();
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
            Mvx.LazyConstructAndRegisterSingleton<IDatabase, DatabaseService>();
            Mvx.LazyConstructAndRegisterSingleton<ISettings, SettingsService>();
            Mvx.RegisterSingleton<IPlatformInformation>(new PlatformInformation(ApplicationContext));
            Mvx.LazyConstructAndRegisterSingleton<IDeviceUidCreator, DeviceUidCreator>();
            Mvx.LazyConstructAndRegisterSingleton<IDeviceHostName, DeviceHostName>();
            Mvx.LazyConstructAndRegisterSingleton<IEnrolementService, EnrolementService>();
            Mvx.LazyConstructAndRegisterSingleton<IExternalConnectedDependency, ExternalConnectedDependencyService>();
            // One control connection serves both: PushService connects, audits, then disconnects.
            Mvx.LazyConstructAndRegisterSingleton<AgentConnection, AgentConnection>();
            Mvx.RegisterSingleton<ICsConnection>(() => Mvx.Resolve<AgentConnection>());
            Mvx.RegisterSingleton<IAudit>(() => Mvx.Resolve<AgentConnection>());
        }
    }
}
