using System;
using System.Security.Cryptography;
using System.Text;
using DorlaRixBackend.Portable;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// Builds the device id from the profile and this device's own identity, so the same profile
    /// and device always give the same id.
    /// </summary>
    public class DeviceUidCreator : IDeviceUidCreator
    {
        private IPlatformInformation platformInformation;

        public DeviceUidCreator(IPlatformInformation platformInformation)
        {
            this.platformInformation = platformInformation;
        }

        public string Generate(Guid profileUid)
        {
            var identity = string.Join("|", profileUid, platformInformation.DeviceID, platformInformation.Manufacturer, platformInformation.Model);
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identity))).ToString();
            }
        }
    }
}
