/*
 * Makes MvvmCross load the Messenger plugin through its plugin bootstrap mechanism.
 */
namespace DorlaRixBackend.Portable.Bootstrap
{
    using MvvmCross.Platform.Plugins;
	
	public class MessengerPluginBootstrap
		: MvxPluginBootstrapAction<MvvmCross.Plugins.Messenger.PluginLoader>
	{
	}
}
