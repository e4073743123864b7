// Stand-in for Mono.Android's Android.OS, Android.Locations, Android.Net.Wifi, Android.Telephony and Android.Util:
// bundles, build facts, file system statistics, power, location, Wi-Fi and telephony managers, as the app calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object Get(string key)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        internal void Put(string key, object value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        internal void PutAll(Bundle other)
        {
            lock (other.values)
            {
                foreach (var pair in other.values)
                {
                    Put(pair.Key, pair.Value);
                }
            }
        }
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        IceCreamSandwichMr1 = 15,
        Kitkat = 19
    }

    // The device's build facts, taken from the machine the host runs on; settable by the host.
    public static class Build
    {
        public static string Model { get; set; } = Environment.MachineName;

        public static string Manufacturer { get; set; } = Environment.OSVersion.Platform.ToString();

        public static string User { get; set; } = Environment.UserName;

        public static class VERSION
        {
            public static string Release { get; set; } = Environment.OSVersion.Version.ToString();

            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Kitkat;
        }
    }

    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
    }

    // Figures of the mounted drive holding the path, in blocks of 4096 bytes; a missing path throws.
    public class StatFs : Java.Lang.Object
    {
        public StatFs(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new ArgumentException("Invalid path: " + path);
            }
            var full = Path.GetFullPath(path);
            var drive = DriveInfo.GetDrives()
                .Where(d => full == d.Name || full.StartsWith(d.Name.TrimEnd('/') + "/"))
                .OrderByDescending(d => d.Name.Length)
                .First();
            BlockSize = 4096;
            BlockCount = drive.TotalSize / BlockSize;
            AvailableBlocks = drive.AvailableFreeSpace / BlockSize;
        }

        public long BlockSize { get; }

        public long BlockCount { get; }

        public long AvailableBlocks { get; }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1
    }

    public class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Context context) => (PowerManager)context.GetSystemService(Context.PowerService);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        // Nothing sleeps here, so acquiring and releasing change nothing.
        public class WakeLock : Java.Lang.Object
        {
            public void Acquire()
            {
            }

            public void Release()
            {
            }
        }
    }
}

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    // Setting an optional value (altitude, bearing, speed, accuracy) also sets its Has flag.
    public class Location : Java.Lang.Object
    {
        private double altitude;
        private float bearing;
        private float speed;
        private float accuracy;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        // Milliseconds since 1970 UTC.
        public long Time { get; set; }

        public bool HasAltitude { get; private set; }

        public bool HasBearing { get; private set; }

        public bool HasSpeed { get; private set; }

        public bool HasAccuracy { get; private set; }

        public double Altitude { get => altitude; set { altitude = value; HasAltitude = true; } }

        public float Bearing { get => bearing; set { bearing = value; HasBearing = true; } }

        public float Speed { get => speed; set { speed = value; HasSpeed = true; } }

        public float Accuracy { get => accuracy; set { accuracy = value; HasAccuracy = true; } }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private readonly Dictionary<PendingIntent, string> requests = new Dictionary<PendingIntent, string>();

        // Providers switched on; the host may change them.
        public HashSet<string> EnabledProviders { get; } = new HashSet<string> { GpsProvider, NetworkProvider };

        // Fine accuracy prefers gps, any other the network provider.
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            var order = criteria.Accuracy == Accuracy.Fine ? new[] { GpsProvider, NetworkProvider } : new[] { NetworkProvider, GpsProvider };
            lock (this)
            {
                return order.FirstOrDefault(p => !enabledOnly || EnabledProviders.Contains(p));
            }
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, PendingIntent intent)
        {
            lock (this)
            {
                requests[intent] = provider;
            }
        }

        // A fix: sent to every pending intent that requested updates, as the extra "location".
        public void DeliverLocation(Location location)
        {
            PendingIntent[] targets;
            lock (this)
            {
                targets = requests.Keys.ToArray();
            }
            foreach (var pending in targets)
            {
                pending.Send(null, 0, new Intent().PutExtra("location", location));
            }
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiConfiguration : Java.Lang.Object
    {
        public int NetworkId { get; set; } = -1;

        public string Ssid { get; set; }

        public string PreSharedKey { get; set; }

        public string[] WepKeys { get; set; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public List<WifiConfiguration> ConfiguredNetworks { get; } = new List<WifiConfiguration>();

        public int AddNetwork(WifiConfiguration config)
        {
            lock (this)
            {
                config.NetworkId = ConfiguredNetworks.Count;
                ConfiguredNetworks.Add(config);
                return config.NetworkId;
            }
        }

        // True for a configured network.
        public bool EnableNetwork(int netId, bool disableOthers)
        {
            lock (this)
            {
                return netId >= 0 && netId < ConfiguredNetworks.Count;
            }
        }
    }
}

namespace Android.Telephony
{
    // A device without SIM: every value null until the host sets it.
    public class TelephonyManager : Java.Lang.Object
    {
        public string DeviceId { get; set; }

        public string Line1Number { get; set; }

        public string NetworkOperatorName { get; set; }

        public string SimSerialNumber { get; set; }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }
}
