// Stand-in for MvvmCross 4 (no registry serves it): main-thread dispatch, lifetime, weak subscriptions, value converters.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    // Posts to the given SynchronizationContext when called from another one; runs inline otherwise (or without a context).
    public class MvxMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        private readonly SynchronizationContext context;

        public MvxMainThreadDispatcher(SynchronizationContext context = null)
        {
            this.context = context;
        }

        public bool RequestMainThreadAction(Action action)
        {
            if (this.context == null || SynchronizationContext.Current == this.context)
            {
                action();
            }
            else
            {
                this.context.Post(_ => action(), null);
            }
            return true;
        }
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action)
        {
            if (Mvx.CanResolve<IMvxMainThreadDispatcher>())
            {
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action);
            }
            else
            {
                action();
            }
        }
    }
}

namespace MvvmCross.Core.Platform
{
    public enum MvxLifetimeEvent
    {
        Deactivated
    }

    public class MvxLifetimeEventArgs : EventArgs
    {
        public MvxLifetimeEventArgs(MvxLifetimeEvent lifetimeEvent)
        {
            LifetimeEvent = lifetimeEvent;
        }

        public MvxLifetimeEvent LifetimeEvent { get; private set; }
    }

    public interface IMvxLifetime
    {
        event EventHandler<MvxLifetimeEventArgs> LifetimeChanged;
    }

    // Registered as IMvxLifetime by the Android setup, whose activities fire Deactivated when the app's last one finishes.
    public class MvxLifetimeMonitor : IMvxLifetime
    {
        public event EventHandler<MvxLifetimeEventArgs> LifetimeChanged;

        public void FireLifetimeChanged(MvxLifetimeEvent lifetimeEvent)
        {
            LifetimeChanged?.Invoke(this, new MvxLifetimeEventArgs(lifetimeEvent));
        }
    }
}

namespace MvvmCross.Platform.WeakSubscription
{
    // The source holds only a weak reference to the subscription: events are forwarded while the subscription lives.
    public sealed class MvxNotifyPropertyChangedEventSubscription : IDisposable
    {
        private readonly INotifyPropertyChanged source;
        private readonly EventHandler<PropertyChangedEventArgs> eventHandler;
        private readonly PropertyChangedEventHandler relay;

        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            this.source = source;
            this.eventHandler = eventHandler;
            var weak = new WeakReference<MvxNotifyPropertyChangedEventSubscription>(this);
            PropertyChangedEventHandler relay = null;
            relay = (s, e) =>
            {
                MvxNotifyPropertyChangedEventSubscription subscription;
                if (weak.TryGetTarget(out subscription))
                {
                    subscription.eventHandler(s, e);
                }
                else
                {
                    source.PropertyChanged -= relay;
                }
            };
            this.relay = relay;
            source.PropertyChanged += relay;
        }

        public void Dispose()
        {
            this.source.PropertyChanged -= this.relay;
        }
    }

    public static class MvxWeakSubscriptionExtensionMethods
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new MvxNotifyPropertyChangedEventSubscription(source, eventHandler);
        }
    }
}

namespace MvvmCross.Platform.Converters
{
    // Base of the converters a binding names; without an override the value passes unchanged.
    public abstract class MvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
