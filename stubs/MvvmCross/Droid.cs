// Stand-in for MvvmCross 4's Android part (no registry serves it): the app's setup and its singleton, the Android
// globals, the presenter that starts a view model's activity, MvxActivity and the splash screen activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Platform
{
    // The types of every loaded assembly (those an assembly cannot load are left out).
    internal static class MvxLoadedTypes
    {
        internal static IEnumerable<Type> All()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null).ToArray();
                }
            });
        }
    }
}

namespace MvvmCross.Platform.Droid
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }
}

namespace MvvmCross.Platform.Droid.Platform
{
    public static class MvxDateTimeExtensionMethods
    {
        public static DateTime FromMillisecondsUnixTimeToUtc(long milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
        }
    }
}

namespace MvvmCross.Droid.Platform
{
    // Initialize registers the framework's services, runs the bootstrap actions of the setup's and the app's
    // assemblies, then the app's own registrations (InitializeLastChance), then loads and initializes the app.
    public abstract class MvxAndroidSetup : IMvxAndroidGlobals
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; private set; }

        protected abstract MvxApplication CreateApp();

        protected virtual void InitializeLastChance()
        {
        }

        public virtual void Initialize()
        {
            var pluginManager = new MvxPluginManager();
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            Mvx.RegisterSingleton<IMvxPluginManager>(pluginManager);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxMainThreadDispatcher(SynchronizationContext.Current));
            Mvx.RegisterSingleton<IMvxLifetime>(new MvxLifetimeMonitor());
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxAndroidViewPresenter(ApplicationContext));

            var app = CreateApp();
            foreach (var type in new[] { GetType().Assembly, app.GetType().Assembly }.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => typeof(IMvxBootstrapAction).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                ((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();
            }
            InitializeLastChance();
            app.LoadPlugins(pluginManager);
            app.Initialize();
        }
    }

    // Holds the app's setup: the class named Setup that derives MvxAndroidSetup in a loaded assembly.
    public sealed class MvxAndroidSetupSingleton
    {
        private static MvxAndroidSetupSingleton instance;
        private readonly MvxAndroidSetup setup;
        private bool initialized;

        private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            this.setup = setup;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (typeof(MvxAndroidSetupSingleton))
            {
                if (instance == null)
                {
                    var type = MvxLoadedTypes.All()
                        .FirstOrDefault(t => t.Name == "Setup" && typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract)
                        ?? throw new InvalidOperationException("No class named Setup derives MvxAndroidSetup");
                    instance = new MvxAndroidSetupSingleton((MvxAndroidSetup)Activator.CreateInstance(type, applicationContext));
                }
                return instance;
            }
        }

        public void EnsureInitialized()
        {
            lock (this)
            {
                if (!initialized)
                {
                    initialized = true;
                    setup.Initialize();
                }
            }
        }
    }

    // Shows a view model by starting the activity whose ViewModel property has its type; the intent carries the
    // view model's type name. Closes a view model by finishing its activity.
    public class MvxAndroidViewPresenter : IMvxViewDispatcher
    {
        internal const string LaunchDataKey = "MvxLaunchData";
        private readonly Context context;

        public MvxAndroidViewPresenter(Context context)
        {
            this.context = context;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            var view = MvxLoadedTypes.All()
                .FirstOrDefault(t => typeof(MvxActivity).IsAssignableFrom(t) && MvxActivity.ViewModelTypeOf(t) == request.ViewModelType);
            if (view == null)
            {
                Mvx.Warning("No view shows " + request.ViewModelType.Name);
                return false;
            }
            var intent = new Intent(context, view).PutExtra(LaunchDataKey, request.ViewModelType.AssemblyQualifiedName);
            intent.SetFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
            return true;
        }

        public bool Close(IMvxViewModel viewModel)
        {
            var activity = MvxActivity.Live.FirstOrDefault(a => a.ViewModel == viewModel);
            if (activity == null)
            {
                return false;
            }
            activity.Finish();
            return true;
        }
    }
}

namespace MvvmCross.Droid.Views
{
    using MvvmCross.Binding.Droid;
    using MvvmCross.Droid.Platform;

    // Gets its view model from the request in its intent (else from its ViewModel property's type) and binds the
    // views of its layout to it.
    public class MvxActivity : Activity
    {
        private static readonly List<MvxActivity> live = new List<MvxActivity>();

        public IMvxViewModel ViewModel { get; set; }

        internal static MvxActivity[] Live
        {
            get
            {
                lock (live)
                {
                    return live.ToArray();
                }
            }
        }

        // The type of the most derived ViewModel property (the views declare `new XVM ViewModel`).
        internal static Type ViewModelTypeOf(Type view)
        {
            return view.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == "ViewModel")
                .OrderByDescending(p => Depth(p.DeclaringType)).First().PropertyType;
        }

        private static int Depth(Type type)
        {
            return type == null ? 0 : 1 + Depth(type.BaseType);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (ViewModel == null)
            {
                var name = Intent?.GetStringExtra(MvxAndroidViewPresenter.LaunchDataKey);
                var type = name != null ? Type.GetType(name, true) : ViewModelTypeOf(GetType());
                ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(type));
            }
            lock (live)
            {
                live.Add(this);
            }
        }

        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            MvxBinder.Bind(Views, ViewModel);
        }

        // Finishing the app's last activity deactivates the app.
        public override void Finish()
        {
            bool last;
            lock (live)
            {
                last = live.Remove(this) && live.Count == 0;
            }
            base.Finish();
            if (last)
            {
                (Mvx.Resolve<IMvxLifetime>() as MvxLifetimeMonitor)?.FireLifetimeChanged(MvxLifetimeEvent.Deactivated);
            }
        }
    }

    // The launcher: makes sure the app's setup ran, then starts the app's first view model.
    public class MvxSplashScreenActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}
