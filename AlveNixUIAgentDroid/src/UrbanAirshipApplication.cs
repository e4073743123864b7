/*
 * Configures the app at start: MvvmCross setup first, then Urban Airship push with fixed options
 * and settings, then, if a location manager and an enabled coarse provider exist, periodic
 * location broadcasts to PushReceiver. If location services are missing, startup ends early with a
 * warning, after push is already configured.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform.Platform;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// Urban Airship application. Completes initialization and configuration.
    /// </summary>
    [Application]
    public class UrbanAirshipApplication : Application
    {
        private LocationManager locationManager;

        public UrbanAirshipApplication()
        {
        }

        public UrbanAirshipApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            var startup = MvxAndroidSetupSingleton.EnsureSingletonAvailable(this.ApplicationContext);
            // Initialization runs before Airship takeoff, so MvvmCross services are ready for the
            // rest of OnCreate.
            startup.EnsureInitialized();

            var options = Com.Urbanairship.AirshipConfigOptions.LoadDefaultOptions(this.ApplicationContext);
            options.AnalyticsEnabled = false; //~ Disable
            options.GcmSender = "YOUR_GCM_SENDER_ID";
            options.ProductionAppKey = "YOUR_PRODUCTION_APP_KEY";
            options.ProductionAppSecret = "YOUR_PRODUCTION_APP_SECRET";
            options.InProduction = true;
            // TakeOff must come before the Shared() calls below, which use the push manager it
            // configures.
            Com.Urbanairship.UAirship.TakeOff(this, options);

            // The quiet time window starts at the current moment and ends at a far-future date,
            // and it is switched on next.
            Com.Urbanairship.UAirship.Shared().PushManager.SetQuietTimeInterval(new Java.Util.Date(), new Java.Util.Date(3000, 1, 1));
            Com.Urbanairship.UAirship.Shared().PushManager.QuietTimeEnabled = true;

            //Assign Device Name for push notification origin display/message
            Com.Urbanairship.UAirship.Shared().PushManager.Alias = Build.Model;

            //Set push notifications ON
            Com.Urbanairship.UAirship.Shared().PushManager.PushEnabled = true;

            // Acquire a reference to the system Location Manager
            locationManager = (LocationManager)Android.App.Application.Context.GetSystemService("location");

            if (locationManager == null)
            {
                MvxTrace.Warning("Location Service Manager unavailable - returned null");
                return;
            }

            // Define the criteria how to select the location provider
            var criteria = new Criteria { Accuracy = Accuracy.Coarse };
            // Passing true limits the choice to enabled providers, and null comes back when none
            // match.
            var locationProvider = locationManager.GetBestProvider(criteria, true);

            if (locationProvider == null)
            {
                MvxTrace.Warning("Location Service Provider unavailable - returned null");
                return;
            }

            // Register for location updates using the Location Manager
            var i = new Intent(this, typeof(PushReceiver));
            i.SetAction(PushReceiver.LOCATION_INTENT);
            // Request code 0 with UpdateCurrent reuses one pending intent across calls and updates
            // its extras.
            var pi = PendingIntent.GetBroadcast(this, 0, i, PendingIntentFlags.UpdateCurrent);

            // Updates come at most every 600000 ms (10 minutes) and only after a move of 500
            // meters or more.
            locationManager.RequestLocationUpdates(locationProvider, 600000, 500, pi);
        }
    }
}
