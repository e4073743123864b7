/*
 * Holds the settings in memory, loading them once from a single-row SQLite table when constructed
 * and writing them back on Save. The constructor blocks until the row is read and turns null text
 * fields into empty strings, except UserName. It also hooks the lifetime event so the SQLite pool
 * is told when the app is deactivated. Save publishes a settings-saved status, updates row 1, and
 * inserts the row instead when the update changes nothing.
 */
using System;

using DorlaRixBackend.Portable;
using MvvmCross.Core.Platform;
using MvvmCross.Platform;
using SQLite;

namespace DorlaRix.Backend
{
	public class SettingsService : ISettings
	{
		private readonly SQLiteAsyncConnection connection;

		public SettingsService (IDatabase database)
		{
			// The cast throws InvalidCastException if the handle is not an SQLiteAsyncConnection.
			connection = (SQLiteAsyncConnection)database.Connection.NativeHandle;
			var settings = connection.Table<SettingsTable> ().FirstOrDefaultAsync ();
			// Waiting here fills every property before the constructor returns. An empty table
			// gives null, which is replaced by a fresh SettingsTable, so dates become
			// DateTime.MinValue and Port becomes 0.
			settings.Wait ();
			var result = settings.Result ?? new SettingsTable ();

			AccountName = result.AccountName ?? string.Empty;
			AccountUID = result.AccountUID ?? string.Empty;
			ProfileName = result.ProfileName ?? string.Empty;
			ProfileUID = result.ProfileUID ?? string.Empty;
			LastLogin = result.LastLogin;
			DeviceUID = result.DeviceUID ?? string.Empty;
			ControlChannelDNS = result.ControlChannelDNS ?? string.Empty;
			Port = result.Port;
			StatusFiresDeviceType = result.StatusFiresDeviceType ?? string.Empty;
			GetApiserver = result.GetApiserver ?? string.Empty;
			WebServiceDNS = result.WebServiceDNS ?? string.Empty;
			MdmURL = result.MdmURL ?? string.Empty;
			PushToken = result.PushToken ?? string.Empty;
			LastAudit = result.LastAudit;
			// UserName is copied as it is, so unlike the other text settings it can stay null.
			UserName = result.UserName;

			var lifetime = Mvx.Resolve<IMvxLifetime> ();
			lifetime.LifetimeChanged += (sender, e) => {
				if (e.LifetimeEvent == MvxLifetimeEvent.Deactivated) {
					SQLiteConnectionPool.Shared.ApplicationSuspended ();
				}
			};
		}

		public string AccountName { get; set; }

		public string AccountUID { get; set; }

		public string ProfileName { get; set; }

		public string ProfileUID { get; set; }

		public DateTime LastLogin { get; set; }

		public string DeviceUID { get; set; }

		public string ControlChannelDNS { get; set; }

		public int Port { get; set; }

		public string WebServiceDNS { get; set; }

		public string MdmURL { get; set; }

		public string PushToken { get; set; }

		public DateTime LastAudit { get; set; }

		public string UserName { get; set; }

		public string UserAgent {
			get {
				return "AlveNix/" + typeof(SettingsService).Assembly.GetName ().Version;
			}
		}

		public string StatusFiresDeviceType { get; set; }

		public string GetApiserver { get; set; }

		public bool Valid {
			get {
				// Only these three fields must be non-empty; the other settings are not checked.
				return !String.IsNullOrEmpty (AccountUID) &&
					!String.IsNullOrEmpty (ProfileUID) &&
					!String.IsNullOrEmpty (ControlChannelDNS);
			}
		}

		public System.Threading.Tasks.Task Save ()
		{
			var updated = new SettingsTable {
				AccountName = AccountName,
				AccountUID = AccountUID,
				ControlChannelDNS = ControlChannelDNS,
				Port = Port,
				StatusFiresDeviceType = StatusFiresDeviceType,
				GetApiserver = GetApiserver,
				DeviceUID = DeviceUID,
				LastLogin = LastLogin,
				ProfileName = ProfileName,
				ProfileUID = ProfileUID,
				PushToken = PushToken,
				WebServiceDNS = WebServiceDNS,
				MdmURL = MdmURL,
				LastAudit = LastAudit,
				UserName = UserName
			};

			// The status is published before the database write has finished.
			this.PublishMethod (CoreStatusType.SettingsSaved);

			// UpdateAsync yields the number of rows changed. A missing row gives 0, and the
			// continuation then inserts it, so the returned task completes only after both steps.
			return connection.UpdateAsync (updated).ContinueWith (t => {
				// assume that if update failed, there is no record
				if (t.Result == 0) {
					connection.InsertAsync (updated).Wait ();
				}
			}
			);
		}

		#region SQLiteTableDefs

		public class SettingsTable
		{
			/// <summary>
			/// Id always reads 1 and ignores writes, so every update targets the same row and the
			/// table holds at most one row.
			/// </summary>
			[PrimaryKey]
			public int Id {
				get {
					return 1;
				}
				set { } //To allow the SQLite API to create the column definition.
			}

			public string AccountName { get; set; }

			public string AccountUID { get; set; }

			public string ProfileName { get; set; }

			public string ProfileUID { get; set; }

			public DateTime LastLogin { get; set; }

			public string DeviceUID { get; set; }

			public string ControlChannelDNS { get; set; }

			public int Port { get; set; }

			public string WebServiceDNS { get; set; }

			public string MdmURL { get; set; }

			public string PushToken { get; set; }

			public DateTime LastAudit { get; set; }

			public string UserName { get; set; }

			public string StatusFiresDeviceType { get; set; }

			public string GetApiserver { get; set; }
		}

		#endregion SQLiteTableDefs
	}
}
