/*
 * Gathers device and app facts for the backend through IPlatformInformation: OS, hardware, screen,
 * battery, storage, phone, installed apps and network interfaces. Every property is computed on
 * each read from Android system services, Build constants, /proc/cpuinfo or StatFs, using the
 * application context given at construction. Nothing is cached. OSName, Memory, Video and
 * Enclosure return fixed values. The telephony getters fall back to an empty string when the
 * service or the value is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Net;
using DorlaRixBackend.Portable;

namespace AlveNix.UI.Agent.Droid
{
    public class PlatformInformation : IPlatformInformation
    {
        private Context applicationContext;

        public PlatformInformation(Context applicationContext)
        {
            this.applicationContext = applicationContext;
        }

        /// <summary>
        /// Returns the first line that contains the search text, case-sensitive, with that text and
        /// every colon removed, then trimmed. "Processor\t: ARMv7 rev 2" becomes "ARMv7 rev 2". A
        /// missing file or no match gives "CPU".
        /// </summary>
        private string FindLine(string filePath, string search)
        {
            if (File.Exists(filePath))
            {
                string inputLine = null;
                using (StreamReader streamReader = File.OpenText(filePath))
                {
                    while ((inputLine = streamReader.ReadLine()) != null)
                    {
                        if (inputLine.Contains(search))
                        {
                            return inputLine.Replace(search, string.Empty).Replace(":", string.Empty).Trim();
                        }
                    }
                }
            }

            return "CPU";
        }

		public string OSName { get { return "Android"; } }

        public string OSVersion { get { return Build.VERSION.Release; } }

        public string Model { get { return Build.Model; } }

        public string Manufacturer { get { return Build.Manufacturer; } }

        public string ScreenWidth
        {
            get
            {
                var displayMetrics = new Android.Util.DisplayMetrics();
                // GetSystemService returns a plain Java object, so JavaCast is needed to reach the
                // window manager's default display.
                var windowManager = applicationContext.GetSystemService(Context.WindowService).JavaCast<Android.Views.IWindowManager>();
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);
                return displayMetrics.WidthPixels.ToString();
            }
        }

        public string ScreenHeight
        {
            get
            {
                var displayMetrics = new Android.Util.DisplayMetrics();
                var windowManager = applicationContext.GetSystemService(Context.WindowService).JavaCast<Android.Views.IWindowManager>();
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);
                return displayMetrics.HeightPixels.ToString();
            }
        }

        public string Processor
        {
            get
            {
                return FindLine("/proc/cpuinfo", "Processor");
            }
        }

        public string Memory
        {
            get
            {
                return "0";
            }
        }

        public string Video
        {
            get
            {
                return string.Empty;
            }
        }

        public int Enclosure
        {
            get
            {
                return 31;
            }
        }

        public string UserName
        {
            get
            {
                return Build.User;
            }
        }

        /// <summary>
        /// Treats /mnt/sdcard as the storage volume and reports its total size as block count times
        /// block size in whole mebibytes. For example, 1,000,000 blocks of 4096 bytes are
        /// 4,096,000,000 bytes, which becomes "3906 MB" after integer division by 1048576. If the
        /// path cannot be opened, the result is "0" with no unit.
        /// </summary>
        private string GetStorageInfo()
        {
            StatFs statistic;
            try
            {
                statistic = new StatFs("/mnt/sdcard");
            }
            catch (Exception)
            {
                return "0";
            }
            
            var bytesAvailable = (long)statistic.BlockCount * (long)statistic.BlockSize;

            return String.Format("{0} MB", bytesAvailable / 1048576);
        }

        public string Storage
        {
            get
            {
                return GetStorageInfo();
            }
        }

        public string ScreenName
        {
            get
            {
                // For example, 1080 by 1920 pixels gives "1080 x 1920".
                return ScreenWidth + " x " + ScreenHeight;
            }
        }

        public string OperatorName
        {
            get
            {
                var telephony = applicationContext.GetSystemService(Context.TelephonyService) as Android.Telephony.TelephonyManager;
                return telephony != null ? telephony.NetworkOperatorName ?? string.Empty : string.Empty;
            }
        }

		public float BatteryLevel
		{
			get
			{
				// Passing a null receiver returns the last sticky battery broadcast without
				// registering anything.
				var battery = applicationContext.RegisterReceiver(null, new Android.Content.IntentFilter(Android.Content.Intent.ActionBatteryChanged));
				int level = battery.GetIntExtra(Android.OS.BatteryManager.ExtraLevel, -1);
				int scale = battery.GetIntExtra(Android.OS.BatteryManager.ExtraScale, -1);
				if (level == -1 || scale == -1) {
					return 50.0f;
				}
				// Level 45 of scale 100 gives 45.0, and level 3 of scale 4 gives 75.0; if either
				// extra is missing, 50.0 is returned instead.
				return  (float)level / (float)scale * 100.0f;
			}
		}

        public string TelephoneNumber
        {
            get
            {
                var telephonyManager = applicationContext.GetSystemService(Context.TelephonyService) as Android.Telephony.TelephonyManager;
                return telephonyManager != null ? telephonyManager.Line1Number ?? string.Empty : string.Empty;
            }
        }

        /// <summary>
        /// Lazy: the package list is fetched when enumeration starts, and each package yields its
        /// label and version name, which may be null.
        /// </summary>
        public IEnumerable<Tuple<string, string>> Software
        {
            get
            {
                Android.Content.PM.PackageManager pm = applicationContext.PackageManager;
                foreach (var pack in pm.GetInstalledPackages(Android.Content.PM.PackageInfoFlags.MetaData))
                {
                    yield return new Tuple<string, string>(pack.ApplicationInfo.LoadLabel(pm), pack.VersionName);
                }
            }
        }

        public string DeviceID
        {
            get
            {
                var telephonyManager = applicationContext.GetSystemService(Context.TelephonyService) as Android.Telephony.TelephonyManager;
                return telephonyManager != null ? telephonyManager.DeviceId ?? string.Empty : string.Empty;
            }
        }

        public IEnumerable<NetworkInterfaceDevice> NetworkInterfaces
        {
            get
            {
                    // Interfaces with no hardware address are skipped. The bytes 00 1A 2B are
                    // formatted as "00-1A-2B" and then "00:1A:2B"; the query runs again on each
                    // enumeration.
                    return from nic in NetworkInterface.NetworkInterfaces.GetEnumerable<NetworkInterface>()
                        where nic.GetHardwareAddress() != null
                        select new NetworkInterfaceDevice
                        {
                            Name = nic.DisplayName,
							Mac = BitConverter.ToString(nic.GetHardwareAddress()).Replace("-", ":")
                        };
            }
        }

        public System.Collections.Generic.IEnumerable<DiskDrive> DiskDrives
        {
            get
            {
                // Drives that are not ready are skipped, and any drive StatFs cannot open is
                // traced and skipped rather than ending the enumeration.
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady)
                    {
                        StatFs stats;
                        try
                        {
                            stats = new StatFs(drive.Name);
                        }
                        catch (Exception)
                        {
                            MvvmCross.Platform.Mvx.Trace("Could not open drive {0}", drive.Name);
                            continue;
                        }

                        // The casts to long come before the multiply: 2,000,000 blocks of 4096
                        // bytes give 8,192,000,000, which overflows int. Free space counts only
                        // blocks available to the app.
                        yield return new DiskDrive
                        {
                            Name = drive.Name,
                            FreeSpace = (long)stats.AvailableBlocks * (long)stats.BlockSize,
                            TotalSpace = (long)stats.BlockCount * (long)stats.BlockSize
                        };
                    }
                }
            }
        }

        public string AppDisplayVersion
        {
            get
            {
                var pm = applicationContext.PackageManager;
                var pi = pm.GetPackageInfo(applicationContext.PackageName, Android.Content.PM.PackageInfoFlags.Activities);
                // Joins the version name and version code, for example "1.2.3 45"; the package
                // info is read once here and again by AppVersion.
                return pi.VersionName + " " + AppVersion;
            }
        }

        public int AppVersion
        {
            get
            {
                var pm = applicationContext.PackageManager;
                var pi = pm.GetPackageInfo(applicationContext.PackageName, Android.Content.PM.PackageInfoFlags.Activities);
                return pi.VersionCode;
            }
        }

        public string ICCID
        {
            get
            {
                // Any exception while reading the SIM serial number yields an empty string.
                try
                {
                    var telephonyManager = applicationContext.GetSystemService(Context.TelephonyService) as Android.Telephony.TelephonyManager;
                    return telephonyManager != null ? telephonyManager.SimSerialNumber ?? string.Empty : string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
