// Stand-in for the Android system around the app (not a Mono.Android type): the seam a host program uses to
// play Android. It registers receiver types, creates activities, runs services and broadcasts; Context.StartActivity
// goes to StartActivityHandler and Activity.Finish to FinishHandler, both set by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    public static class AndroidHost
    {
        private static readonly List<Type> receivers = new List<Type>();
        private static readonly Dictionary<Type, Task> services = new Dictionary<Type, Task>();

        public static Action<Intent> StartActivityHandler { get; set; }

        public static Action<Activity> FinishHandler { get; set; }

        // Battery level in percent reported by the sticky battery intent.
        public static int BatteryLevel { get; set; } = 100;

        public static void RegisterReceiver(Type receiverType)
        {
            lock (receivers)
            {
                receivers.Add(receiverType);
            }
        }

        // Creates the activity, gives it the intent and runs its OnCreate.
        public static Activity LaunchActivity(Type activityType, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent;
            activity.Create(null);
            return activity;
        }

        // True when one of the component's [IntentFilter]s names the intent's action (and its data scheme, if any).
        public static bool Matches(Type componentType, Intent intent) =>
            componentType.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(intent.Action) && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme));

        // Waits until every intent handed to a service so far has been handled.
        public static bool WaitForServices(int millisecondsTimeout)
        {
            Task[] pending;
            lock (services)
            {
                pending = services.Values.ToArray();
            }
            return Task.WaitAll(pending, millisecondsTimeout);
        }

        // An explicit intent reaches its class; an implicit one every registered receiver whose filter matches.
        // Delivery is synchronous, with the application context.
        internal static void Broadcast(Context sender, Intent intent)
        {
            Type[] targets;
            lock (receivers)
            {
                targets = intent.ComponentType != null ? new[] { intent.ComponentType } : receivers.Where(r => Matches(r, intent)).ToArray();
            }
            foreach (var type in targets)
            {
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(sender.ApplicationContext, intent);
            }
        }

        // Each service class handles its intents one at a time, in order, on a worker thread.
        internal static void RunService(Intent intent)
        {
            var type = intent.ComponentType;
            lock (services)
            {
                services.TryGetValue(type, out var last);
                services[type] = (last ?? Task.CompletedTask).ContinueWith(_ =>
                {
                    try
                    {
                        ((IntentService)Activator.CreateInstance(type)).HandleIntent(intent);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(type.Name + " failed: " + ex);
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}
