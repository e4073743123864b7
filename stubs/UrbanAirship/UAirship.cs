// Stand-in for the Urban Airship push SDK (Com.Urbanairship, Xamarin.UrbanAirship.Push): config options, take-off,
// the push manager's settings and the push message, as the app calls them.
using System;
using Android.App;
using Android.Content;
using Java.Util;

namespace Com.Urbanairship
{
    public class AirshipConfigOptions : Java.Lang.Object
    {
        public bool AnalyticsEnabled { get; set; } = true;

        public string GcmSender { get; set; }

        public string ProductionAppKey { get; set; }

        public string ProductionAppSecret { get; set; }

        public bool InProduction { get; set; }

        public static AirshipConfigOptions LoadDefaultOptions(Context context) => new AirshipConfigOptions();
    }

    public class UAirship : Java.Lang.Object
    {
        private static UAirship shared;

        private UAirship(Application application)
        {
            PushManager = new PushManager(application);
        }

        public PushManager PushManager { get; }

        // The first take-off of the process counts; later ones are ignored.
        public static void TakeOff(Application application, AirshipConfigOptions options)
        {
            lock (typeof(UAirship))
            {
                shared = shared ?? new UAirship(application);
            }
        }

        public static UAirship Shared() => shared ?? throw new InvalidOperationException("UAirship.TakeOff has not been called.");
    }

    public class PushManager : Java.Lang.Object
    {
        public const string ActionChannelUpdated = "com.urbanairship.push.CHANNEL_UPDATED";
        public const string ExtraChannelId = "com.urbanairship.push.EXTRA_CHANNEL_ID";
        public const string ActionPushReceived = "com.urbanairship.push.RECEIVED";
        public const string ExtraPushMessage = "com.urbanairship.push.EXTRA_PUSH_MESSAGE";

        private readonly Context context;
        private bool pushEnabled;

        internal PushManager(Context context)
        {
            this.context = context;
        }

        public string Alias { get; set; }

        public bool QuietTimeEnabled { get; set; }

        // Made once push is first enabled (the channel registration).
        public string ChannelId { get; private set; }

        // Enabling push registers a channel and broadcasts CHANNEL_UPDATED with its id.
        public bool PushEnabled
        {
            get => pushEnabled;
            set
            {
                bool registering = value && !pushEnabled;
                pushEnabled = value;
                if (registering)
                {
                    ChannelId = ChannelId ?? Guid.NewGuid().ToString();
                    context.SendBroadcast(new Intent(ActionChannelUpdated).PutExtra(ExtraChannelId, ChannelId));
                }
            }
        }

        // No push is shown here, so there is no quiet time to keep.
        public void SetQuietTimeInterval(Date startTime, Date endTime)
        {
        }
    }
}

namespace Xamarin.UrbanAirship.Push
{
    // A received push, carried as the intent extra PushManager.ExtraPushMessage.
    public class PushMessage : Java.Lang.Object
    {
        public PushMessage(string alert)
        {
            Alert = alert;
        }

        public string Alert { get; }
    }
}
