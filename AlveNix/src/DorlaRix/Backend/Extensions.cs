using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;

namespace DorlaRix.Backend
{
	internal static class Extensions
	{
		public static deviceDto SingleDevice(this searchResultDto sDto)
		{
			var devs = sDto.profiles.SelectMany(p => p.devices ?? Enumerable.Empty<deviceDto>(), (p, d) => d);
			var favs = sDto.profiles.SelectMany(p => p.favourites ?? Enumerable.Empty<deviceDto>(), (p, d) => d);
			var both = devs.Concat(favs);
            
			if (both.Count() > 1)
			{
				throw new Exception("SingleDevice returned multiple");
			}
            
			return both.FirstOrDefault();
		}

		public static Task IgnoreExceptions(this Task task)
		{
			task.ContinueWith(c => { var e = c.Exception; if (e != null) Mvx.Trace("Ignoring Exception - " + e.Message); }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
			return task;
		}

		public static byte[] ByteReverse<T>(this T t) where T : struct
		{
			var bytes = DefaultBytesProviders.GetDefaultProvider<T>().GetBytes(t);
			Array.Reverse(bytes);
			return bytes;
		}
	}
}
