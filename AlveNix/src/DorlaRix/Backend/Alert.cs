/*
 * Holds one monitoring alert as an SQLite row, built either empty or from a monitorAlertDto.
 * Equality and hashing rest only on Uid, so instances with the same Uid match in sets and lookups
 * whatever their other fields hold.
 */
using System;
using DorlaRixBackend.Portable;
using MvvmCross.Core.ViewModels;
using SQLite;

namespace DorlaRix.Backend
{
	public class Alert : MvxNotifyPropertyChanged, IEquatable<Alert>, IAlert
	{
		public Alert ()
		{
		}

		/// <summary>
		/// Optional text fields fall back to empty strings, while Uid and MonitorDescription are
		/// copied as given; Read and Resolved start false.
		/// </summary>
		public Alert (monitorAlertDto alertDto)
		{
			Uid = alertDto.uid;
			DeviceId = alertDto.deviceId;
			MonitorDescription = alertDto.monitorDescription;
			ProfileName = alertDto.profileName ?? string.Empty;
			DeviceName = alertDto.deviceName ?? string.Empty;
			DeviceDescription = alertDto.deviceDescription ?? string.Empty;
			OperatingSystem = alertDto.operationSystem ?? string.Empty;
			Model = alertDto.model ?? string.Empty;
			LastUser = alertDto.lastUser ?? string.Empty;
			Responded = alertDto.responded;
			Triggered = alertDto.triggered;
		}

		#region IEquatable

		public bool Equals (Alert other)
		{
			// A null argument never counts as equal.
			if (ReferenceEquals(null, other)) {
				return false;
			}

			return Uid.Equals(other.Uid);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Alert);
		}

		public override int GetHashCode()
		{
			// Uses only Uid, keeping hashes consistent with Equals.
			return Uid.GetHashCode();
		}

		#endregion

		#region properties
		/// <summary>
		/// Uid also serves as the SQLite primary key for the stored row.
		/// </summary>
		[PrimaryKey]
		public string Uid { get; set; }
		public long DeviceId { get; set; }
		public string MonitorDescription { get; set; }
		public string ProfileName { get; set; }
		public string DeviceName { get; set; }
		public string DeviceDescription { get; set; }
		public string OperatingSystem { get; set; }
		public string Model { get; set; }
		public string LastUser { get; set; }
		public bool Responded { get; set; }
		public DateTime Triggered { get; set; }

		private bool read;

		public bool Read {
			get {
				return read;
			}
			set {
				read = value;
				// Only Read raises a change notification; other setters stay silent.
				RaisePropertyChanged (() => Read);
			}
		}

		public bool Resolved { get; set; }

		/// <summary>
		/// Takes the resolved state the server reports.
		/// </summary>
		public void Update (bool resolved)
		{
			// Changes only Resolved, leaving Read as it was.
			Resolved = resolved;
		}

		#endregion
	}
}
