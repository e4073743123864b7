// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Net: contexts, intents, receivers,
// the content resolver and the package manager, as the app calls them.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.App.Admin;
using Android.Content.PM;
using Android.Locations;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string DevicePolicyService = "device_policy";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";
        public const string WindowService = "window";

        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public Context ApplicationContext => Application.Context ?? this;

        public ContentResolver ContentResolver => new ContentResolver();

        public PackageManager PackageManager => new PackageManager(this);

        public string PackageName => ApplicationContext.GetType().Assembly.GetName().Name.ToLowerInvariant();

        // One manager of each kind per process.
        public Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        DevicePolicyService => new DevicePolicyManager(),
                        LocationService => new LocationManager(),
                        PowerService => new PowerManager(),
                        TelephonyService => new TelephonyManager(),
                        WifiService => new WifiManager(),
                        WindowService => new WindowManager(),
                        _ => null
                    };
                    if (service != null)
                    {
                        services[name] = service;
                    }
                }
                return service;
            }
        }

        public ComponentName StartService(Intent service)
        {
            if (service.ComponentType == null || !typeof(IntentService).IsAssignableFrom(service.ComponentType))
            {
                return null;
            }
            AndroidHost.RunService(service);
            return new ComponentName(this, Java.Lang.Class.FromType(service.ComponentType));
        }

        public void StartActivity(Intent intent) => AndroidHost.StartActivityHandler?.Invoke(intent);

        public void SendBroadcast(Intent intent) => AndroidHost.Broadcast(this, intent);

        // Only the sticky battery intent is served; a receiver passed here is not registered (nobody passes one).
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (!filter.HasAction(Intent.ActionBatteryChanged))
            {
                return null;
            }
            return new Intent(Intent.ActionBatteryChanged)
                .PutExtra(BatteryManager.ExtraLevel, AndroidHost.BatteryLevel)
                .PutExtra(BatteryManager.ExtraScale, 100);
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Java.Lang.Class cls)
        {
            ClassName = cls.Name;
        }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Flags = o.Flags;
            ComponentType = o.ComponentType;
            Extras.PutAll(o.Extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        // The class of an explicit intent (SetClass / new Intent(context, type)); null for an implicit one.
        public Type ComponentType { get; set; }

        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Extras.Put(name, value);
            return this;
        }

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public string GetStringExtra(string name) => Extras.Get(name) as string;

        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int value ? value : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        // Only file: uris have content here; any other scheme has no provider.
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme != "file")
            {
                throw new FileNotFoundException("No content provider: " + uri);
            }
            return File.OpenRead(uri.Path);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }

        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataMimeType { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 0x1,
        MetaData = 0x80
    }

    // Knows one installed package: the app, described by its assembly (version Major.Minor as name, Build as code).
    public class PackageManager : Java.Lang.Object
    {
        private readonly PackageInfo app;

        internal PackageManager(Context context)
        {
            var name = context.ApplicationContext.GetType().Assembly.GetName();
            app = new PackageInfo
            {
                PackageName = context.PackageName,
                VersionName = name.Version.ToString(2),
                VersionCode = name.Version.Build,
                ApplicationInfo = new ApplicationInfo(name.Name)
            };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => app;

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) => new List<PackageInfo> { app };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }

        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        private readonly string label;

        public ApplicationInfo(string label)
        {
            this.label = label;
        }

        public string LoadLabel(PackageManager pm) => label;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri FromFile(string path) => new Uri(new System.Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        public string Path => System.Uri.UnescapeDataString(new System.Uri(text).AbsolutePath);

        public override string ToString() => text;
    }
}
