using System;
using System.Threading.Tasks;

namespace DorlaRixBackend.Portable
{
    /// <summary>
    /// Settings stored on the device; changes persist only after Save is awaited.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Name of the account on the backend (System Name)
        /// </summary>
        string AccountName { get; set; }
        /// <summary>
        /// The Guid for this account
        /// </summary>
        string AccountUID { get; set; }
        /// <summary>
        /// Name of a given profile
        /// </summary>
        string ProfileName { get; set; }
        /// <summary>
        /// The guid of the given profile
        /// </summary>
        string ProfileUID { get; set; }
        /// <summary>
        /// when I last logged in to this device
        /// </summary>
        DateTime LastLogin { get; set; }
        /// <summary>
        /// the guid for this particular device
        /// </summary>
        string DeviceUID { get; set; }
        /// <summary>
        /// DNS for the control channel
        /// </summary>
        string ControlChannelDNS { get; set; }
        /// <summary>
        /// Port of the control channel
        /// </summary>
        int Port { get; set; }
        /// <summary>
        /// DNS for the standard web service (User login, Get profiles, etc.)
        /// </summary>
        string WebServiceDNS { get; set; }
        /// <summary>
        /// URL for the MDM service
        /// </summary>
        string MdmURL { get; set; }
        /// <summary>
        /// The client-side required identifier to receive push notification messages
        /// </summary>
        string PushToken { get; set; }
        /// <summary>
        /// My login name on the backend
        /// </summary>
        string UserName { get; set; }
        /// <summary>
        /// Time of the last audit
        /// </summary>
        DateTime LastAudit { get; set; }
        /// <summary>
        /// User agent sent when logging in to the control channel
        /// </summary>
        string UserAgent { get; }
        /// <summary>
        /// Device type reported when registering for push notifications
        /// </summary>
        string StatusFiresDeviceType { get; set; }
        /// <summary>
        /// Host (and port) of the API server that takes push registrations
        /// </summary>
        string GetApiserver { get; set; }
        /// <summary>
        /// Returns whether or not this settings object is valid
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Persist the contents of this object.
        /// </summary>
        Task Save();
    }
}
