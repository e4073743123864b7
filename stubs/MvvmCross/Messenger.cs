// Stand-in for the MvvmCross 4 Messenger plugin (no registry serves MvvmCross): the members this project calls.
using System;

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

    public class PluginLoader
    {
    }
}
