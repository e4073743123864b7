/*
 * Holds the home screen state: enrolment status, account identifiers, connection and audit status,
 * and navigation to the account and about screens. It refreshes bound properties from three
 * sources. These are Messenger core status messages delivered on the main thread, PropertyChanged
 * from the enrolment service, and PropertyChanged from the external connection dependency.
 * Displayed values are read live from those services, except the audit flag, which is cached from
 * messages.
 */
namespace AlveNix.ViewModels.Agent
{
    using MvvmCross.Platform.WeakSubscription;
    using MvvmCross.Plugins.Messenger;
    using DorlaRixBackend.Portable;
    using AlveNix.Core;

    public class HomeVM : BaseViewModel
    {
        private IPlatformInformation platformInformation;

        private ISettings settings;

        private IEnrolementService enrolementService;

        private IExternalConnectedDependency externalConnectedDependency;

        /// <summary>
        /// Set only by AgentAuditStateChanged messages; starts false.
        /// </summary>
        private bool auditing;

        /// <summary>
        /// Tokens are kept in fields because a Messenger subscription lasts only while its token
        /// stays referenced.
        /// </summary>
        private MvxSubscriptionToken token;
        private MvxSubscriptionToken tokenOption;

        /// <summary>
        /// Held so the weak PropertyChanged subscriptions stay alive as long as this view model.
        /// </summary>
        private MvvmCross.Platform.WeakSubscription.MvxNotifyPropertyChangedEventSubscription enrolementSubscription;

        private MvvmCross.Platform.WeakSubscription.MvxNotifyPropertyChangedEventSubscription externalConnectedSubscription;

        public HomeVM(ISettings settings, IPlatformInformation platformInformation, IEnrolementService enrolementService, IExternalConnectedDependency externalConnectedDependency)
        {
            this.externalConnectedDependency = externalConnectedDependency;
            this.settings = settings;
            this.platformInformation = platformInformation;
            this.enrolementService = enrolementService;

            this.token = this.MessageHub.SubscribeOnMainThread<CoreStatusMessage>((d) => this.CoreStatusChanged(d));
            // The option message is published as its own type, so it needs a second subscription
            // to reach the same handler.
            this.tokenOption = this.MessageHub.SubscribeOnMainThread<CoreOptionStatusMessage<bool>>((d) => this.CoreStatusChanged(d));
            // The service raises this after Enrole saves settings, so every property derived from
            // enrolment is refreshed together.
            this.enrolementSubscription = this.enrolementService.WeakSubscribe((s, e) =>
            {
                this.RaisePropertyChanged(() => this.IsEnroled);
                this.RaisePropertyChanged(() => this.ShowProgress);
                this.RaisePropertyChanged(() => this.Account);
                this.RaisePropertyChanged(() => this.Profile);
                this.RaisePropertyChanged(() => this.DeviceUID);
            });
            this.externalConnectedSubscription = this.externalConnectedDependency.WeakSubscribe((s, e) =>
            {
                this.RaisePropertyChanged(() => this.IsConnected);
                this.RaisePropertyChanged(() => this.Status);
                this.RaisePropertyChanged(() => this.ShowProgress);
            });
        }

        public MvvmCross.Core.ViewModels.IMvxCommand AccountCommand
        {
            get
            {
                // A new command is built on each get. The target screen is chosen when the command
                // runs, by whether settings are valid at that moment.
                return new MvvmCross.Core.ViewModels.MvxCommand(() =>
                {
                    if (!this.settings.Valid)
                    {
                        this.ShowViewModel<AccountJoinVM>();
                    }
                    else
                    {
                        this.ShowViewModel<AccountInfoVM>();
                    }
                });
            }
        } 

        public MvvmCross.Core.ViewModels.IMvxCommand AboutCommand
        {
            get
            {
                return new MvvmCross.Core.ViewModels.MvxCommand(() => this.ShowViewModel<AboutVM>());
            }
        }

        private void CoreStatusChanged(CoreStatusMessage coreStatus)
        {
            switch (coreStatus.CoreStatus)
            {
                case CoreStatusType.CommunicationsStateChanged:
                    {
                        this.FirePropertyChanged(() => this.IsConnected);
                        this.FirePropertyChanged(() => this.Status);
                        this.FirePropertyChanged(() => this.ShowProgress);
                        break;
                    }
                case CoreStatusType.AgentAuditStateChanged:
                    {
                        // Messages with this status must be CoreOptionStatusMessage<bool>, or the
                        // cast throws. The switch ignores other status types.
                        this.auditing = ((CoreOptionStatusMessage<bool>)coreStatus).Option;
                        this.FirePropertyChanged(() => this.Status);
                        this.FirePropertyChanged(() => this.ShowProgress);
                        break;
                    }
            }
        }

        #region Properties

        public bool IsEnroled
        {
            get { return this.enrolementService.IsEnroled; }
        }

        public string Account
        {
            get { return this.settings.AccountUID; }
        }

        public string Profile
        {
            get { return this.settings.ProfileUID; }
        }

        public string DeviceUID
        {
            get { return this.settings.DeviceUID; }
        }

        public bool IsConnected
        {
            get { return this.externalConnectedDependency.IsConnected; }
        }

        public bool ShowProgress
        {
            // True while enrolled but not connected, or while auditing. For example, enrolled,
            // disconnected and not auditing gives true.
            get { return (this.IsEnroled && !this.IsConnected) || auditing; }
        }

        public string Status
        {
            // Auditing wins: auditing with a live connection still shows "Auditing".
            get { return this.auditing ? "Auditing" : (this.IsConnected ? "Connected" : "Connecting"); }
        }

        public IPlatformInformation Information
        {
            get { return this.platformInformation; }
        }

        #endregion
    }
}
