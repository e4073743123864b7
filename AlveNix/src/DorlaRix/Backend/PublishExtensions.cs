using System;
using System.Linq.Expressions;
using DorlaRixBackend.Portable;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace DorlaRix.Backend
{
	/// <summary>
	/// Publishes status and device property changes on the messenger, with the caller as sender.
	/// </summary>
	internal static class PublishExtensions
	{
		public static void PublishMethod (this object sender, CoreStatusType coreStatus)
		{
			Mvx.Resolve<IMvxMessenger> ().Publish (new CoreStatusMessage (sender, coreStatus));
		}

		public static void PublishMethod<T> (this object sender, CoreStatusType coreStatus, T option)
		{
			Mvx.Resolve<IMvxMessenger> ().Publish (new CoreOptionStatusMessage<T> (sender, coreStatus, option));
		}

		public static void PublishMethod<TSender, T> (this TSender sender, Expression<Func<T>> property)
		{
			var name = ((MemberExpression)property.Body).Member.Name;
			Mvx.Resolve<IMvxMessenger> ().Publish (new DeviceOptionMessage<T> (sender, name, property.Compile () ()));
		}
	}
}
