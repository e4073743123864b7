/*
 * Keeps in-memory caches of device profiles, recently used devices, alerts and favourite software
 * job components, and stores alerts in a local SQLite database. Remote data comes from an
 * AlveNixService web service, whose Begin/End method pairs are wrapped as tasks with
 * Task.Factory.FromAsync. DevicesAsync fills or extends the shared profile cache, which the Find
 * overloads, FilteredOnline and AddToRecentlyUsed then read. FindAlert depends on Alerts having
 * loaded the alert snapshot, and FindSoftwareJobComponent depends on QuickComponentsAsync having
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorlaRixBackend.Portable;
using MvvmCross.Plugins.Messenger;
using SQLite;

namespace DorlaRix.Backend
{
    public class DataStore
    {
        /// <summary>
        /// Supplies the session Id for every service call and the LoggedIn check in DevicesAsync,
        /// and is passed into each Profile built here.
        /// </summary>
        ILoginSession session;

        /// <summary>
        /// Taken from the native handle with an "as" cast, so it is null when the handle is not a
        /// SQLiteAsyncConnection.
        /// </summary>
        SQLiteAsyncConnection db;

        /// <summary>
        /// Assigned only by QuickComponentsAsync, and null until that has run.
        /// </summary>
        IEnumerable<SoftwareJobComponent> quickJobs;

        /// <summary>
        /// Replaced by DevicesAsync when it caches a result, and otherwise extended by that method
        /// one device at a time.
        /// </summary>
        IEnumerable<Profile> profiles;

        /// <summary>
        /// Created lazily by AddToRecentlyUsed, which groups devices by profile and keeps the total
        /// at five.
        /// </summary>
        List<Profile> recentlyUsed;

        /// <summary>
        /// Snapshot of the whole local alert table, reloaded on each call to Alerts.
        /// </summary>
        IEnumerable<Alert> alerts;

        DateTime lastUpdatedUTC;

        bool filteredOnline;

        ISettings settings;

        /// <summary>
        /// Lets callers iterate safely before any profile list has been cached.
        /// </summary>
        IEnumerable<IProfile> Profiles()
        {
            return profiles == null ? Enumerable.Empty<Profile>().Cast<IProfile>() : profiles.Cast<IProfile>();
        }

        public DataStore(ILoginSession loginSession, IDatabase database, ISettings settings)
        {
            session = loginSession;

            db = database.Connection.NativeHandle as SQLiteAsyncConnection;

            this.settings = settings;
        }

        /// <summary>
        /// Each Profile enumerates its devices, so SelectMany flattens them all into one device
        /// sequence. The small recently used list is searched first, and the full cache only when
        /// that search finds nothing.
        /// </summary>
        public IDevice Find(long id)
        {
            ////Find in the recently used profiles first, as likely to find here
            var found = RecentlyUsed()
                .SelectMany(profile => profile, (profile, device) => device)
                .FirstOrDefault(d => d.Id == id);

            if (found == null)
            {
                ////Now find in the profile list
                found = Profiles()
                    .SelectMany(profile => profile, (profile, device) => device)
                    .FirstOrDefault(d => d.Id == id);
            }

            return found;
        }

        /// <summary>
        /// Only recently used devices are searched here, so a device that exists only in the full
        /// profile cache returns null.
        /// </summary>
        public IDevice Find(string session)
        {
            return RecentlyUsed()
                .SelectMany(profile => profile, (profile, device) => device)
                .FirstOrDefault(d => d.Session == session);
        }

        /// <summary>
        /// Returns the first recently used profile that reports containing the device, or null if
        /// none does.
        /// </summary>
        public Profile Find(Device device)
        {
            return RecentlyUsed()
                .FirstOrDefault(p => p.Contains(device));
        }

        /// <summary>
        /// Needs Alerts to have run first, because alerts stays null until then.
        /// </summary>
        public Alert FindAlert(string uid)
        {
            return alerts.FirstOrDefault(d => d.Uid == uid);
        }

        /// <summary>
        /// Counts rows that are both unread and unresolved, across all devices when device is null.
        /// </summary>
        public Task<int> UnreadAlertsAsync(Device device)
        {

            return device == null
                        ? db.Table<Alert>().Where(a => a.Read == false && a.Resolved == false).CountAsync()
                        : db.Table<Alert>().Where(a => a.Read == false && a.Resolved == false && a.DeviceId == device.Id).CountAsync();              
        }       

        /// <summary>
        /// The status is published only after the row write completes, so listeners see the stored
        /// state.
        /// </summary>
        public async Task<int> UpdateAlertAsync(Alert alert)
        {        
            int result = await db.UpdateAsync(alert);

            this.PublishMethod(CoreStatusType.AlertUpdateSucceeded);

            return result;
        }

        public SoftwareJobComponent FindSoftwareJobComponent(string id)
        {
            // First throws when no component has the given id.
            return quickJobs.First(d => d.Id == id);
        }

        /// <summary>
        /// Asks the server about each locally unresolved alert, one call at a time, and marks and
        /// saves only those the server reports as resolved.
        /// </summary>
        public async Task UpdateResolvedAlertsAsync()
        {
            ////Get a list of unresolved alerts from local storage          
            var localAlerts = await db.Table<Alert>().Where(a => a.Resolved == false).ToListAsync();

            ////If there are no alerts stored locally then nothing to do
            if (localAlerts == null)
            {
                return;
            }

            var dorlaRix = new AlveNixService(settings.WebServiceDNS, session.Id, string.Empty);

            foreach (Alert alert in localAlerts)
            {
                ////Check if the alert has been resolved on the server
                if (await Task.Factory.FromAsync(dorlaRix.BegingetIsMonitorAlertResolved, dorlaRix.EndgetIsMonitorAlertResolved, alert.Uid, null) == false)
                {
                    ////NO - so just continue
                    continue;
                }

                // Update(true) is the same call Alerts uses to copy the server's resolved flag
                // onto a local alert.
                alert.Update(true);

                await UpdateAlertAsync(alert);
            }
        }

        public async Task<IEnumerable<SoftwareJobComponent>> QuickComponentsAsync()
        {
            var dorlaRix = new AlveNixService(settings.WebServiceDNS, session.Id, string.Empty);

            // An empty cache is stored when the service returns null, so later lookups search an
            // empty sequence and not a null one.
            var components = await Task.Factory.FromAsync(dorlaRix.BegingetFavouriteComponentList, dorlaRix.EndgetFavouriteComponentList, null);
            
            if (components == null)
            {
                return quickJobs = Enumerable.Empty<SoftwareJobComponent>();
            }
            
            // The list is materialised so that repeated reads of quickJobs do not rebuild the
            // wrappers.
            return quickJobs = components.OrderBy(quickJob => quickJob.name).Select(quickJob => new SoftwareJobComponent(quickJob)).ToList();
        }

        public Task<IEnumerable<Profile>> DevicesAsync(string search, bool cacheResult)
        {
            // When logged out, no request is made, and an already completed task carries the
            // cached profiles or an empty list.
            if (!session.LoggedIn)
            {
                var taskComplete = new TaskCompletionSource<IEnumerable<Profile>>();
                taskComplete.SetResult(profiles ?? Enumerable.Empty<Profile>());

                return taskComplete.Task;
            }

            var dorlaRix = new AlveNixService(settings.WebServiceDNS, session.Id, string.Empty);

            // With no search text the full profile list is requested. Otherwise the device search
            // is called with offline set to the opposite of FilteredOnline, and only its profiles
            // are kept.
            var apiRequest =
                string.IsNullOrEmpty(search)

                    ? Task.Factory.FromAsync(dorlaRix.BegingetProfileList, dorlaRix.EndgetProfileList, null)

                    : Task.Factory.FromAsync(dorlaRix.Beginsearch, dorlaRix.Endsearch, "device", new[] { 
                              new variableDto() { name = "query", value = search },
                              new variableDto() { name = "favourite", value = false.ToString() },
                              new variableDto() { name = "offline", value = ( !FilteredOnline).ToString() }
                            }, null)
                        .ContinueWith(searchResult => searchResult.Result.profiles);

            // A faulted request or a null result gives an empty list. Profiles that have neither
            // favourites nor devices are dropped, and the rest are wrapped with the current
            // FilteredOnline value.
            return apiRequest.ContinueWith(t =>

                    t.IsFaulted || t.Result == null

                    ? Enumerable.Empty<Profile>()

                    : (from profile in t.Result where profile.favourites != null || profile.devices != null select new Profile(profile, session, settings){FilteredOnline = FilteredOnline}).ToList())

                .ContinueWith(t =>
                {
                    // This continuation runs on the caller's synchronization context, so the
                    // profiles field is changed there. FromCurrentSynchronizationContext throws if
                    // the caller has no context.
                    if (cacheResult)
                    {
                        profiles = t.Result;
                    }
                    else if (profiles != null)
                    {
                        // In a non-cached search, only the first device of the first returned
                        // profile is merged into the cache, and only when that device id is not
                        // cached yet.
                        var profile = t.Result.FirstOrDefault();

                        if (profile != null)
                        {
                            var device = profile.FirstOrDefault();

                            if (device != null)
                            {
                                //// Synthetic tree if devices from different profiles all
                                //// come back at once and don't share a parent profile
                                if ((from p in profiles from d in p where d.Id == device.Id select d).FirstOrDefault() == null)
                                {
                                    var existing = profiles.FirstOrDefault(p => p.Id == profile.Id);

                                    if (existing != null)
                                    {
                                        existing.Add((Device)device);
                                    }
                                    else
                                    {
                                        // No cached profile has this id, so a new profile holding
                                        // just this device is appended. The field then holds a
                                        // concatenated sequence and not a list.
                                        profiles = profiles.Concat(new List<Profile> { new Profile(profile.Name, profile.Id, session, settings) { (Device)device } });
                                    }
                                }
                            }
                        }
                    }

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public IEnumerable<Profile> RecentlyUsed()
        {
            return recentlyUsed ?? Enumerable.Empty<Profile>();
        }

        private Task<monitorAlertDto[]> FetchAllAlertsAsync()
        {
            var dorlaRix = new AlveNixService(settings.WebServiceDNS, session.Id, string.Empty);
            // A fresh service instance is built for each call, as in the other methods.
            return Task.Factory.FromAsync(dorlaRix.BegingetMonitorAlerts, dorlaRix.EndgetMonitorAlerts, null);
        }

        /// <summary>
        /// When the local table has rows and update is false, stored alerts are returned, resolved
        /// ones included, newest Triggered first. Otherwise server alerts are merged in and only
        /// unresolved ones are returned.
        /// </summary>
        public async Task<IEnumerable<Alert>> Alerts(Device device, bool update)
        {            
            var alertsResult = await db.Table<Alert>().ToListAsync();
            this.alerts = alertsResult;

            ////If the local store is NOT empty and we're only updating resolved alerts, 
            ////then just return it as there won't be any new alerts added as part of a resolved update
            if ((alertsResult.Count > 0) && (update == false))
            {

                return device == null ?                
                       alertsResult.OrderByDescending(a => a.Triggered) :

                       alertsResult.Where(a => a.DeviceId == device.Id).OrderByDescending(a => a.Triggered);
            }

            var alerts = await FetchAllAlertsAsync();

            // The query is deferred, so the reconcile pass and the insert each enumerate it again
            // and build separate Alert objects from the DTOs.
            var apiAlerts = from alert in alerts where alert != null select new Alert(alert);

            // Local and server alerts are paired by Uid, keeping only pairs where the server copy
            // is unresolved.
            var localAlertsReconcile = await
                                        Task.Factory.StartNew(() =>
                                            
                                                 from local in alertsResult from api in apiAlerts 
                                                    where api.Resolved == false && local.Uid == api.Uid 
                                                        select new Tuple<Alert, Alert>(local, api));                     
                
            foreach (Tuple<Alert, Alert> localAlert in localAlertsReconcile)
            {
                localAlert.Item1.Update(localAlert.Item2.Resolved);

                if (localAlert.Item2.Resolved == false)
                {
                    continue;
                }

                await UpdateAlertAsync(localAlert.Item1);
            }      

            // Writes every server alert, replacing existing rows that share a key, before the
            // table is reloaded for the result.
            await db.InsertOrReplaceAllWithChildrenAsync(apiAlerts);
          
            var newAlertsResult = await db.Table<Alert>().ToListAsync();
            this.alerts = newAlertsResult;

            return device == null ? 

                   newAlertsResult.Where(a => a.Resolved == false).OrderByDescending(a => a.Triggered) :

                   newAlertsResult.Where(a => a.DeviceId == device.Id && a.Resolved == false).OrderByDescending(a => a.Triggered);
        }

        public DateTime WhenLastUpdatedUTC
        {
            get
            {
                return lastUpdatedUTC;
            }
        }

        /// <summary>
        /// A change is pushed to each cached profile, but no new request is made.
        /// </summary>
        public bool FilteredOnline
        {
            get { return filteredOnline; }
            set
            {
                if (filteredOnline != value)
                {
                    filteredOnline = value;

                    if (profiles == null)
                    {
                        return;
                    }

                    foreach (Profile profile in profiles)
                    {
                        profile.FilteredOnline = value;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if the device is already listed. Otherwise the device is stamped with
        /// DateTime.Now, the oldest device is evicted when five are already held, and the new
        /// device is added.
        /// </summary>
        public void AddToRecentlyUsed(Device device, Profile profile)
        {
            if (recentlyUsed == null)
            {
                recentlyUsed = new List<Profile>();
            }

            ////If the device isn't in the recently used list already, then add it
            IDevice existing = recentlyUsed.SelectMany(p => p).FirstOrDefault(d => d.Id == device.Id);

            if (existing != null)
            {
                return;
            }

            device.RecentlyUsed = DateTime.Now;

            ////Remove any oldest items in list if there are more than 5 recently used devices already
            if (recentlyUsed.SelectMany(p => p).Count() == 5)
            {
                ////Find the oldest item in the list and delete
                var oldest = recentlyUsed.SelectMany(p => p).Min(d => ((Device)d).RecentlyUsed);

                var oldestDevice = (Device)recentlyUsed.SelectMany(p => p).First(d => DateTime.Equals(((Device)d).RecentlyUsed, oldest));

                var oldestProfile = recentlyUsed.First(p => p.Contains(oldestDevice));

                oldestProfile.Remove(oldestDevice);

                if (oldestProfile.Count() == 0)
                {
                    ////remove as no devices left
                    recentlyUsed.Remove(oldestProfile);
                }
            }

            // When no profile is passed, the owning profile is looked up in the cache, and First
            // throws if no cached profile contains the device.
            var deviceProfile = profile ?? profiles.First(p => p.Contains(device));

            ////NOW ADD THE NEW ITEM TO THE LIST
            var current = recentlyUsed.Find(p => p.Id == deviceProfile.Id);

            if (current != null)
            {
                current.Add(device);
            }
            else ////Profile DOESN'T exist in list so add new profile
            {
                // A new Profile with the same name and id is inserted at the front, so grouping
                // devices here does not change the cached profiles.
                recentlyUsed.Insert(0, new Profile(deviceProfile.Name, deviceProfile.Id, session, settings) { device });
            }
        }
    }
}
