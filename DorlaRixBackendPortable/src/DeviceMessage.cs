/*
 * Defines messenger messages announcing that some device property changed, naming that property as
 * a plain string. The generic subclass adds one typed value alongside the name.
 */
using MvvmCross.Plugins.Messenger;

namespace DorlaRixBackend.Portable
{
    public class DeviceMessage : MvxMessage
    {
        /// <summary>
        /// The name is stored exactly as given, including null. Nothing checks it against real
        /// property names, so subscribers must match the strings themselves.
        /// </summary>
        private string propertyChanged;

        public DeviceMessage(object sender, string propertyChanged)
            : base(sender)
        {
            this.propertyChanged = propertyChanged;
        }

        public string PropertyChanged
        {
            get { return propertyChanged; }
        }
    }

    public class DeviceOptionMessage<TParameter> : DeviceMessage
    {
        public DeviceOptionMessage(object sender, string propertyChanged, TParameter option)
            : base(sender, propertyChanged)
        {
            this.Option = option;
        }

        public TParameter Option { get; private set; }
    }
}
