using System;
using System.Net.Http;
using System.Threading.Tasks;
using DorlaRixBackend.Portable;
using MvvmCross.Platform;

namespace DorlaRix.Backend
{
	public sealed class PushNotificationService : IPushNotificationService
	{
		private ISettings settings;

		public PushNotificationService(ISettings settings)
		{
			this.settings = settings;
		}

		public async Task ReceiveTokenAsync(bool ok, string token)
		{
			try
			{
				string base64Token = null;
				if (ok)
				{
					var data = Convert.FromBase64String(token);
					base64Token = Convert.ToBase64String(data);
				}

				var content = new StringContent(string.Format("os={0}&ok={1}&token={2}", settings.StatusFiresDeviceType, ok, base64Token));
				var httpClient = new HttpClient {Timeout = TimeSpan.FromSeconds(10)};

				HttpResponseMessage response = await httpClient.PostAsync("https://" + settings.GetApiserver + "/api/application/register", content);
				if (response != null && response.IsSuccessStatusCode)
				{
					string results = await response.Content.ReadAsStringAsync();
					Mvx.Trace("Push notification registration successful - {0}", results);
					return;
				}

				Mvx.Warning("Push notification registration failed");
			}
			catch (Exception ex)
			{
				Mvx.Error("Push notification registration failed - {0}", ex.Message);
			}
		}
	}
}
