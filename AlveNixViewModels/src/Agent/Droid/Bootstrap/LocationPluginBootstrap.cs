/*
 * Bootstrap action that makes MvvmCross load the Location plugin that App requests.
 */
namespace AlveNix.ViewModels.Agent.Droid.Bootstrap
{
    using MvvmCross.Platform.Plugins;

    public class LocationPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Location.PluginLoader>
    {
    }
}
