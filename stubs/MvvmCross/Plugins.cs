// Stand-in for the MvvmCross 4 plugin framework (no registry serves MvvmCross): the members this project calls.
namespace MvvmCross.Platform.Plugins
{
    public class MvxPluginBootstrapAction<TPlugin> where TPlugin : new()
    {
    }
}
