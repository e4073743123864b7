// Stand-in for MvvmCross 4 (no registry serves it): bootstrap actions, plugin loaders and the plugin manager.
using System;
using System.Collections.Generic;

namespace MvvmCross.Platform
{
    // The host runs every bootstrap action class it finds at start-up.
    public interface IMvxBootstrapAction
    {
        void Run();
    }
}

namespace MvvmCross.Platform.Plugins
{
    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader, new();
    }

    // Loads each plugin once, by creating its loader.
    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly HashSet<Type> loaded = new HashSet<Type>();

        public void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader, new()
        {
            lock (this.loaded)
            {
                if (!this.loaded.Add(typeof(TLoader)))
                {
                    return;
                }
            }
            new TLoader().EnsureLoaded();
        }
    }

    public class MvxPluginBootstrapAction<TPlugin> : IMvxBootstrapAction where TPlugin : IMvxPluginLoader, new()
    {
        public virtual void Run()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePluginLoaded<TPlugin>();
        }
    }
}
