using System.Collections.Generic;
using System.Linq;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
	public class Profile : IProfile
	{
		private profileDto profile;
		private IList<Device> devices;
		private ILoginSession loginSession;
		private ISettings settings;
		private bool filteredOnline;
		private string name;
		private string id;

		public Profile(profileDto profiledto, ILoginSession loginSession, ISettings settings)
		{
			profile = profiledto;
			this.loginSession = loginSession;
			this.settings = settings;
		}

		public Profile(string profileName, string profileId, ILoginSession loginSession, ISettings settings)
		{
			name = profileName;
			id = profileId;
			devices = new List<Device>();
			this.loginSession = loginSession;
			this.settings = settings;
		}

		internal void Add(Device device)
		{
			devices.Insert(0, device);
		}

		internal void Remove(Device device)
		{
			devices.Remove(device);
		}

		public string Name
		{
			get { return profile == null ? name : profile.name; }
		}

		public string Id
		{
			get { return profile == null ? id : profile.uid; }
		}

		public bool FilteredOnline
		{
			get { return filteredOnline; }
			internal set { filteredOnline = value; }
		}

		public IEnumerator<IDevice> GetEnumerator()
		{
			return Devices.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private IEnumerable<IDevice> Devices
		{
			get
			{
				if (profile != null)
				{
					if (devices == null)
					{
						var favs = Enumerable.Empty<Device>();
						var devs = Enumerable.Empty<Device>();

						if (profile.favourites != null)
						{
							favs = from d in profile.favourites select new Device(d, true, loginSession, settings);
						}

						if (profile.devices != null)
						{
							devs = from d in profile.devices select new Device(d, false, loginSession, settings);
						}

						var all = devs.Concat(favs);

						devices = (from d in all orderby d.HostName orderby d.Session == null ascending select d).ToList();
					}

					if (filteredOnline)
					{
						return from device in devices where device.Session != null select device;
					}
				}

				return devices.Cast<IDevice>();
			}
		}
	}
}
