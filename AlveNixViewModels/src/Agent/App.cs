/*
 * Sets up the application. HomeVM is the start screen, and the Messenger and Location plugins are
 * loaded so view models can resolve them.
 */
namespace AlveNix.ViewModels.Agent
{
    using MvvmCross.Platform.Plugins;

    public class App : MvvmCross.Core.ViewModels.MvxApplication
    {
        public App()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            this.RegisterAppStart<HomeVM>();
        }

        public override void LoadPlugins(IMvxPluginManager pluginManager)
        {
            base.LoadPlugins(pluginManager);
            // Messenger backs BaseViewModel.MessageHub, which HomeVM uses for its status messages.
            pluginManager.EnsurePluginLoaded<MvvmCross.Plugins.Messenger.PluginLoader>();
            pluginManager.EnsurePluginLoaded<MvvmCross.Plugins.Location.PluginLoader>();
        }
    }
}
