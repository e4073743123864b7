/*
 * Registered for the boot-completed broadcast; OnReceive has an empty body, so receiving it does
 * nothing.
 */
using Android.Content;

namespace AlveNix.UI.Agent.Droid
{
    [BroadcastReceiver(Permission = "android.permission.RECEIVE_BOOT_COMPLETED")]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
