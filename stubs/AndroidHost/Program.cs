// Stand-in for an Android device and its user (not a Mono.Android type): starts the agent from the manifest
// attributes of its assembly ([Application], [Activity], [BroadcastReceiver], [IntentFilter]), runs its main thread,
// and takes one command a line on stdin: screen, tap ID, back, open [FILE], scan [FILE], push JSON, admin on|off,
// location LAT LON, policy, quit. Toasts and traces print as they happen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Locations;
using Android.Net.Wifi;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Com.Urbanairship;
using Xamarin.UrbanAirship.Push;
using ZXing.Mobile;
using AndroidRuntime = Android.Runtime.AndroidHost;

namespace AndroidHost
{
    // The app's main thread: work posted to it runs in order on one thread.
    internal sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        // Runs the action on the main thread and waits for it, with everything posted before it.
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public void Start()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }
    }

    public static class Program
    {
        private static readonly MainLoop MainThread = new MainLoop();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static Assembly app;
        private static Application application;

        public static void Main(string[] args)
        {
            app = typeof(AlveNix.UI.Agent.Droid.Setup).Assembly;
            MainThread.Start();
            MainThread.Invoke(Start);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    MainThread.Invoke(() => Execute(line.Trim()));
                    Settle();
                }
            }
            Settle();
        }

        private static IEnumerable<Type> Components<T>() where T : Attribute =>
            app.GetTypes().Where(t => t.GetCustomAttribute<T>() != null);

        private static void Start()
        {
            // The app's own files folder, where it keeps its settings database.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            application = (Application)Activator.CreateInstance(Components<ApplicationAttribute>().Single());
            foreach (var receiver in Components<BroadcastReceiverAttribute>())
            {
                AndroidRuntime.RegisterReceiver(receiver);
            }
            AndroidRuntime.StartActivityHandler = intent => MainThread.Post(_ => StartActivity(intent), null);
            AndroidRuntime.FinishHandler = activity => Stack.Remove(activity);
            application.OnCreate();
            StartActivity(new Intent().SetClass(application, Components<ActivityAttribute>().Single(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher)));
        }

        // An explicit intent starts its activity, an implicit one the activity whose filter matches; a NoHistory
        // activity left behind is finished.
        private static void StartActivity(Intent intent)
        {
            var type = intent.ComponentType ?? Components<ActivityAttribute>().FirstOrDefault(t => AndroidRuntime.Matches(t, intent));
            if (type == null)
            {
                Console.WriteLine("system screen: " + intent.Action);
                return;
            }
            var current = Stack.LastOrDefault();
            if (current != null && current.GetType().GetCustomAttribute<ActivityAttribute>().NoHistory)
            {
                current.Finish();
            }
            Stack.Add(AndroidRuntime.LaunchActivity(type, intent));
            Console.WriteLine("activity: " + type.Name);
        }

        // Waits until the services are done and the main thread has run what they and the app posted.
        private static void Settle()
        {
            for (int i = 0; i < 5; i++)
            {
                AndroidRuntime.WaitForServices(10000);
                MainThread.Invoke(() => { });
                Thread.Sleep(100);
            }
        }

        private static void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var argument = words.Length > 1 ? words[1].Trim() : null;
            switch (words[0])
            {
                case "screen":
                    Screen();
                    break;
                case "tap":
                    var view = Stack.Last().Views.FirstOrDefault(v => v.Id == ResourceId(argument));
                    Console.WriteLine(view == null ? "no view " + argument : "tapped " + argument);
                    view?.PerformClick();
                    break;
                case "back":
                    Stack.LastOrDefault()?.Finish();
                    Console.WriteLine(Stack.Count == 0 ? "app closed" : "activity: " + Stack.Last().GetType().Name);
                    break;
                case "open":
                    var open = new Intent(Intent.ActionView);
                    if (argument != null)
                    {
                        open.SetData(Android.Net.Uri.FromFile(Path.GetFullPath(argument)));
                    }
                    StartActivity(open);
                    break;
                case "scan":
                    MobileBarcodeScanner.InFrontOfCamera = argument == null ? null : File.ReadAllText(argument);
                    break;
                case "push":
                    application.SendBroadcast(new Intent(PushManager.ActionPushReceived).PutExtra(PushManager.ExtraPushMessage, new PushMessage(argument)));
                    break;
                case "admin":
                    var admin = new Intent(argument == "on" ? DeviceAdminReceiver.ActionDeviceAdminEnabled : DeviceAdminReceiver.ActionDeviceAdminDisabled);
                    application.SendBroadcast(admin.SetClass(application, Components<BroadcastReceiverAttribute>().Single(t => typeof(DeviceAdminReceiver).IsAssignableFrom(t))));
                    break;
                case "location":
                    var position = argument.Split(' ');
                    var manager = (LocationManager)application.GetSystemService(Context.LocationService);
                    manager.DeliverLocation(new Location("gps")
                    {
                        Latitude = double.Parse(position[0], CultureInfo.InvariantCulture),
                        Longitude = double.Parse(position[1], CultureInfo.InvariantCulture),
                        Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                    });
                    break;
                case "policy":
                    Console.WriteLine(application.GetSystemService(Context.DevicePolicyService));
                    foreach (var network in ((WifiManager)application.GetSystemService(Context.WifiService)).ConfiguredNetworks)
                    {
                        Console.WriteLine("wifi {0} {1}", network.Ssid, network.PreSharedKey != null ? "WPA" : "WEP");
                    }
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        private static int? ResourceId(string name) =>
            (int?)app.GetType("AlveNix.UI.Agent.Droid.Resource+Id").GetField(name)?.GetValue(null);

        // The current activity: each view with an id, its text and visibility, and its links.
        private static void Screen()
        {
            var activity = Stack.LastOrDefault();
            if (activity == null)
            {
                Console.WriteLine("screen: (none)");
                return;
            }
            var ids = app.GetType("AlveNix.UI.Agent.Droid.Resource+Id").GetFields().ToDictionary(f => (int)f.GetValue(null), f => f.Name);
            Console.WriteLine("screen: " + activity.GetType().Name + " \"" + activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label + "\"");
            foreach (var view in activity.Views.Where(v => ids.ContainsKey(v.Id)))
            {
                var text = view as TextView;
                Console.WriteLine("  {0} {1} {2}{3}", ids[view.Id], view.GetType().Name, view.Visibility, text == null ? string.Empty : " \"" + text.Text + "\"");
                var spannable = text?.TextFormatted as ISpannable;
                if (spannable != null)
                {
                    foreach (URLSpan span in spannable.GetSpans(0, spannable.Length(), Java.Lang.Class.FromType(typeof(URLSpan))))
                    {
                        var paint = new TextPaint();
                        span.UpdateDrawState(paint);
                        Console.WriteLine("    link {0} {1}", span.URL, paint.UnderlineText ? "underlined" : "not underlined");
                    }
                }
            }
        }
    }
}
