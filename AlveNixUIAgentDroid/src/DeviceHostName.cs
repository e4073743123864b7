using System.Net;
using Android.OS;
using DorlaRixBackend.Portable;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// The network host name of this device, or one made from its model when the system gives
    /// none.
    /// </summary>
    public class DeviceHostName : IDeviceHostName
    {
        public string GetHostName()
        {
            var name = Dns.GetHostName();
            if (string.IsNullOrWhiteSpace(name) || name == "localhost")
            {
                return "android-" + (Build.Model ?? "device").Replace(' ', '-');
            }

            return name;
        }
    }
}
