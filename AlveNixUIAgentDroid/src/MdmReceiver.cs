/*
 * A device admin receiver whose enable and disable callbacks tell
 * ExternalConnectedDependencyService to refresh IsConnected. The admin policies are declared in
 * the device_admin XML resource.
 */
using Android.App;
using Android.App.Admin;
using Android.App.Backup;
using Android.Content;
using MvvmCross.Platform;

namespace AlveNix.UI.Agent.Droid
{
    [BroadcastReceiver(Label = "Panda MDM", Permission = "android.permission.BIND_DEVICE_ADMIN")]
    [MetaData("android.app.device_admin", Resource = "@xml/device_admin")]
    [IntentFilter(new[] { "android.app.action.DEVICE_ADMIN_ENABLED" })]
    public class MdmReceiver : DeviceAdminReceiver
    {
        public override void OnEnabled(Context context, Intent intent)
        {
            base.OnEnabled(context, intent);
            // The cast needs the registered IExternalConnectedDependency to be this concrete
            // class, otherwise it throws; the same refresh runs on disable because IsConnected
            // reads the admin state live.
            var dependency = (ExternalConnectedDependencyService)Mvx.Resolve<AlveNix.ViewModels.Agent.IExternalConnectedDependency>();
            dependency.SetAdminActivated();
        }

        public override void OnDisabled(Context context, Intent intent)
        {
            base.OnDisabled(context, intent);
            var dependency = (ExternalConnectedDependencyService)Mvx.Resolve<AlveNix.ViewModels.Agent.IExternalConnectedDependency>();
            dependency.SetAdminActivated();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            base.OnReceive(context, intent);
        }
    }
}
