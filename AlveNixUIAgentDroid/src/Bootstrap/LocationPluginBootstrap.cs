/*
 * Hooks the MvvmCross Location plugin loader into plugin bootstrapping at startup.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Location;

namespace AlveNix.UI.Agent.Droid.Bootstrap
{
    public class LocationPluginBootstrap
          : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
