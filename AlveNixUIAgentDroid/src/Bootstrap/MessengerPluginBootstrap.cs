/*
 * Hooks the MvvmCross Messenger plugin loader into plugin bootstrapping at startup.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Messenger;

namespace AlveNix.UI.Agent.Droid.Bootstrap
{
    public class MessengerPluginBootstrap
          : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
