using System;
using System.IO;
using MvvmCross.Core.Platform;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlveNix.Tests
{
    /// <summary>
    /// What the program sets up before the library runs: a scratch HOME (the settings database
    /// lives there) and the MvvmCross services it resolves.
    /// </summary>
    internal static class TestHost
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "alvenix-tests-" + Environment.ProcessId);

        static TestHost()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Mvx.RegisterSingleton<IMvxLifetime>(new MvxLifetimeMonitor());
            new PluginLoader().EnsureLoaded();
        }

        public static void Init()
        {
        }
    }
}
