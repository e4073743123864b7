/*
 * Implements IDorlaRix by passing authentication calls to the injected login session and data
 * queries and updates to a DataStore built through the MvvmCross IoC container. Methods that need
 * an authenticated user call CheckLoggedIn first, which throws before the session or store is
 * touched. Interface arguments are cast to the concrete Device, Profile and Alert classes before
 * they reach the store, so callers must pass those implementations; any other non-null type throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorlaRixBackend.Portable;
using MvvmCross.Platform;

namespace DorlaRix.Backend
{
    public class BackendService : IDorlaRix
    {
        ILoginSession loginSession;
        ISettings settings;

        DataStore datastore;

        public BackendService (ILoginSession loginSession, ISettings settings)
        {
            this.loginSession = loginSession;
            this.settings = settings;

            // IocConstruct resolves DataStore's constructor dependencies from the container, so
            // those registrations must exist before this service is created.
            datastore = Mvx.IocConstruct<DataStore> ();
        }

        /// <summary>
        /// Throws a plain Exception when the session reports no login; callers get no partial
        /// result.
        /// </summary>
        void CheckLoggedIn ()
        {
            if (!loginSession.LoggedIn) {
                throw new Exception ("You need to login first.");
            }
        }

        public Task Login(string username, string password)
        {
            return loginSession.Login (username, password);
        }

        public Task<bool> ValidateTOTP(string otp)
        {
            CheckLoggedIn ();
            // The one-time code is checked against the current session's Id, which is why a login
            // must already exist.
            return loginSession.OTPAuth(otp,loginSession.Id);
        }

        public void Logout()
        {
            loginSession.Logout ();
        }

        public async Task<IEnumerable<IProfile>> FindDevicesAsync (string search, bool cacheResult)
        {
            CheckLoggedIn ();

            return await datastore.DevicesAsync (search, cacheResult);
        }

        public async Task<IEnumerable<IAlert>> GetAlertsAsync (IDevice device, bool update)
        {
            Mvx.Trace("GetAlertsAsync called");

            return await datastore.Alerts ((Device)device, update);
        }

        public Task<int> GetAlertsUnreadCount (IDevice device)
        {
            return datastore.UnreadAlertsAsync ((Device)device);

        }

        public async Task<IEnumerable<ISoftwareJobComponent>> GetQuickComponents ()
        {
            return await datastore.QuickComponentsAsync ();
        }

        public ISoftwareJobComponent GetQuickComponent (string id)
        {
            return datastore.FindSoftwareJobComponent (id);
        }

        public IDevice GetDevice (long id)
        {
            return datastore.Find (id);
        }

        public IDevice GetDevice (string session)
        {
            return datastore.Find (session);
        }

        public IProfile GetProfile (IDevice device)
        {
            return datastore.Find((Device)device);
        }

        public IEnumerable<IProfile> GetRecentlyUsedDevices ()
        {
            // Cast is lazy: an element that is not an IProfile throws only when the sequence is
            // enumerated.
            return datastore.RecentlyUsed().Cast<IProfile> ();
        }

        public IAlert GetAlert (string uid)
        {
            return datastore.FindAlert (uid);
        }

        /// <summary>
        /// With the default null profile the cast yields null, so a device can be stored without a
        /// profile.
        /// </summary>
        public void Store (IDevice device, IProfile profile = null)
        {
            datastore.AddToRecentlyUsed ((Device)device, (Profile)profile);
        }

        public ILoginSession Session {
            get {
                return loginSession;
            }
        }

        public ISettings Settings {
            get {
                return settings;
            }
        }

        public async Task<bool> UpdateAlertAsync (IAlert alert)
        {
            var numRows = await datastore.UpdateAlertAsync ((Alert)alert);
            // Succeeds only when exactly one row changed; zero rows (alert not found) or several
            // both give false.
            return numRows == 1;
        }

        public Task UpdateResolvedAlerts()
        {
            return datastore.UpdateResolvedAlertsAsync ();
        }

        public bool HasPermission(String permissionName)
        {
            return loginSession.HasPermission (permissionName);
        }
    }
}
