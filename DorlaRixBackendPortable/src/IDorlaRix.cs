/*
 * Central service contract for the app. It covers logging in and out with a one-time password
 * check, searching device profiles, reading and updating alerts and unread counts, listing quick
 * job components, and looking up devices, profiles and alerts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorlaRixBackend.Portable
{
    public interface IDorlaRix
    {
        void Logout();
        Task Login(string userName, string password);
        Task<bool> ValidateTOTP(string otp);
        Task<IEnumerable<IProfile>> FindDevicesAsync(string search, bool cacheResult);
        Task<IEnumerable<IAlert>> GetAlertsAsync(IDevice device, bool update);
        Task<int> GetAlertsUnreadCount(IDevice device);
        Task<IEnumerable<ISoftwareJobComponent>> GetQuickComponents();
        ISoftwareJobComponent GetQuickComponent(string id);
        IDevice GetDevice(long id);
        /// <summary>
        /// Devices can be looked up either by numeric id or by session string.
        /// </summary>
        IDevice GetDevice(string session);
        IProfile GetProfile(IDevice device);
        IEnumerable<IProfile> GetRecentlyUsedDevices();
        IAlert GetAlert(string uid);
        /// <summary>
        /// The profile defaults to null, so a device can be stored without naming its profile.
        /// </summary>
        void Store(IDevice device, IProfile profile = null);
        ILoginSession Session { get; }
        Task<bool> UpdateAlertAsync(IAlert alert);
        Task UpdateResolvedAlerts();
        ISettings Settings { get; }
        bool HasPermission(string permissionName);
    }
}
