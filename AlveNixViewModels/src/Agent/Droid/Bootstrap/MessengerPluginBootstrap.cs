/*
 * Bootstrap action that makes MvvmCross load the Messenger plugin that App requests.
 */
namespace AlveNix.ViewModels.Agent.Droid.Bootstrap
{
    using MvvmCross.Platform.Plugins;

    public class MessengerPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Messenger.PluginLoader>
    {
    }
}
