// Stand-in for the MvvmCross 4 Messenger plugin (no registry serves MvvmCross): messages, subscriptions and the hub.
using System;
using System.Collections.Generic;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    // Keeps its subscription alive: the hub holds subscriptions weakly. Dispose unsubscribes.
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action<MvxMessage> delivery;
        private readonly Action unsubscribe;

        internal MvxSubscriptionToken(Action<MvxMessage> delivery, Action unsubscribe)
        {
            this.delivery = delivery;
            this.unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            this.unsubscribe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    // Delivers a message to the live subscribers of exactly its type.
    public class MvxMessengerHub : MvxMainThreadDispatchingObject, IMvxMessenger
    {
        private readonly Dictionary<Type, List<WeakReference<Action<MvxMessage>>>> subscriptions = new Dictionary<Type, List<WeakReference<Action<MvxMessage>>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return this.Add(typeof(TMessage), m => deliveryAction((TMessage)m));
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return this.Add(typeof(TMessage), m => this.InvokeOnMainThread(() => deliveryAction((TMessage)m)));
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            var live = new List<Action<MvxMessage>>();
            lock (this.subscriptions)
            {
                List<WeakReference<Action<MvxMessage>>> list;
                if (!this.subscriptions.TryGetValue(message.GetType(), out list))
                {
                    return;
                }
                list.RemoveAll(w =>
                {
                    Action<MvxMessage> delivery;
                    if (!w.TryGetTarget(out delivery))
                    {
                        return true;
                    }
                    live.Add(delivery);
                    return false;
                });
            }
            foreach (var delivery in live)
            {
                delivery(message);
            }
        }

        private MvxSubscriptionToken Add(Type messageType, Action<MvxMessage> delivery)
        {
            var reference = new WeakReference<Action<MvxMessage>>(delivery);
            List<WeakReference<Action<MvxMessage>>> list;
            lock (this.subscriptions)
            {
                if (!this.subscriptions.TryGetValue(messageType, out list))
                {
                    list = new List<WeakReference<Action<MvxMessage>>>();
                    this.subscriptions.Add(messageType, list);
                }
                list.Add(reference);
            }
            return new MvxSubscriptionToken(delivery, () =>
            {
                lock (this.subscriptions)
                {
                    list.Remove(reference);
                }
            });
        }
    }

    // Loading the plugin registers the messenger.
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }
    }
}
