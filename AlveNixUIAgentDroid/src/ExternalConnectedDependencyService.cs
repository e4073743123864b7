/*
 * Reports whether the agent is connected, meaning it holds device admin rights and has a push
 * token. The value is worked out again on each read. It comes from the DevicePolicyManager state
 * of the MdmReceiver component and from either the stored settings token or an in-memory flag.
 * MdmReceiver and push code call the Set methods. These raise PropertyChanged for IsConnected so
 * that bound view models read it again.
 */
using System.ComponentModel;
using Android.Content;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using AlveNix.ViewModels.Agent;
using Java.Lang;
using AlveNix.ViewModels;
using DorlaRixBackend.Portable;
using IPlatformInformation = DorlaRixBackend.Portable.IPlatformInformation;

namespace AlveNix.UI.Agent.Droid
{
    public class ExternalConnectedDependencyService : IExternalConnectedDependency, INotifyPropertyChanged
    {
        private Context context;
        private bool pushTokenReceived;

        public ExternalConnectedDependencyService()
        {
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For example, admin active with no stored token is still connected once
        /// SetPushActivated(true) has run.
        /// </summary>
        public bool IsConnected
        {
            get 
            { 
                return AdminActivated && (PushTokenStored || pushTokenReceived); 
            }
        }

        /// <summary>
        /// The context is resolved from MvvmCross globals on first use, so the constructor needs no
        /// Android context.
        /// </summary>
        private Context Context
        {
            get
            {
                if (context == null)
                {
                    context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
                }

                return context;
            }
        }

        private bool AdminActivated
        {
            get
            {
                var comp = new ComponentName(Context, Class.FromType(typeof(MdmReceiver)));
                var dpm = (Android.App.Admin.DevicePolicyManager)Context.GetSystemService(Context.DevicePolicyService);
                return dpm.IsAdminActive(comp);
            }
        }

        private bool PushTokenStored
        {
            get
            {
                string pushToken = Mvx.Resolve<DorlaRixBackend.Portable.ISettings>().PushToken;
                return !string.IsNullOrEmpty(pushToken);
            }
        }

        private void RaiseConnectedChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("IsConnected"));
            }
        }

        /// <summary>
        /// Stores nothing; admin state is always read live, so this only signals bindings to read
        /// it again.
        /// </summary>
        public void SetAdminActivated()
        {
            RaiseConnectedChanged();
        }

        public void SetPushActivated(bool activated)
        {
            pushTokenReceived = activated;
            RaiseConnectedChanged();
        }
    }
}
