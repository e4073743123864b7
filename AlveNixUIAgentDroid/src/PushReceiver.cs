using Android.Content;
using AlveNix.ViewModels.Agent;
using MvvmCross.Platform;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// Hands push broadcasts (channel updated, push received) and location fixes to the push
    /// service; a channel update also tells the connected dependency that push is active.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { "com.urbanairship.push.CHANNEL_UPDATED" })]
    [IntentFilter(new[] { "com.urbanairship.push.RECEIVED" })]
    public class PushReceiver : BroadcastReceiver
    {
        public const string LOCATION_INTENT = "com.alvenix.agent.LOCATION";

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "com.urbanairship.push.CHANNEL_UPDATED")
            {
                ((ExternalConnectedDependencyService)Mvx.Resolve<IExternalConnectedDependency>()).SetPushActivated(true);
            }

            PushService.RunIntentInService(context, intent);
        }
    }
}
