// Stand-in for the MvvmCross 4 Location plugin (no registry serves MvvmCross): the fix types and the plugin loader.
using System;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.Location
{
    public class MvxCoordinates
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? Heading { get; set; }

        public double? Speed { get; set; }

        public double? Accuracy { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxGeoLocation()
        {
            Coordinates = new MvxCoordinates();
        }

        public DateTimeOffset Timestamp { get; set; }

        public MvxCoordinates Coordinates { get; set; }
    }

    // The app reads its fixes itself (from Android location broadcasts), so loading registers no service.
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
        }
    }
}
