/*
 * Delivers incoming data to at most one handler. Subscribe replaces any earlier Subscriber,
 * Unsubscribe removes it only for the same handler, and Handle forwards each block with the state
 * given at Subscribe. Subscribe and Unsubscribe lock _sync; Handle does not.
 */
using System;
using AlveNix.Mellalio.Core.Networking;

namespace AlveNix.Mellalio.Core.Agent
{
    public class Subscriber
    {
        public readonly IDataHandler Handler;
        public readonly Object State;
        public Subscriber(IDataHandler dh, Object state)
        {
            Handler = dh;
            State = state;
        }

        public void Handle(MemBlock b, ISender retpath, PType ptype)
        {
            Handler.HandleData(b, retpath, ptype, State);
        }

        /// <summary>
        /// Equality looks only at the handler reference; the state is ignored.
        /// </summary>
        public override bool Equals(Object o)
        {
            Subscriber so = o as Subscriber;
            if (so != null)
            {
                return (so.Handler == Handler);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Handler.GetHashCode();
        }
    }

    public class SimpleSource : ISource
    {
        protected Subscriber _sub;
        protected Object _sync;

        public SimpleSource()
        {
            _sync = new Object();
        }

        public virtual void Subscribe(IDataHandler hand, Object state)
        {
            lock (_sync)
            {
                _sub = new Subscriber(hand, state);
            }
        }

        public virtual void Unsubscribe(IDataHandler hand)
        {
            lock (_sync)
            {
                if (_sub != null && _sub.Handler == hand)
                {
                    _sub = null;
                }
                else
                {
                    // Unsubscribing a handler that is not the current one, or when none is
                    // subscribed, throws and leaves the current subscriber in place.
                    throw new Exception(string.Format("Handler: {0}, not subscribed", hand));
                }
            }
        }

        public virtual void Handle(MemBlock b, ISender retpath, PType ptype)
        {
            // Reading _sub once into a local keeps the null check and the call on the same
            // subscriber even if Unsubscribe runs meanwhile.
            Subscriber s = _sub;
            if (s != null)
            {
                s.Handle(b, retpath, ptype);
            }
        }
    }    
}
