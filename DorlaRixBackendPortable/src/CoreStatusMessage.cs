/*
 * Defines messenger messages that report a change in core state, tagged with a status kind. The
 * generic subclass also carries one typed value with that status, which is set once in the
 * constructor and is read-only from outside.
 */
using MvvmCross.Plugins.Messenger;

namespace DorlaRixBackend.Portable
{
    public enum CoreStatusType
    {
        Settings,
        LoginSession,
        LoginSessionRenewal,
        Connection,
        UnreadAlertCount,
        Auditing,
        AlertUpdateSucceeded,
        /// <summary>
        /// These last three members are aliases that share values with earlier ones: SettingsSaved
        /// is 0 like Settings, CommunicationsStateChanged is 3 like Connection, and
        /// AgentAuditStateChanged is 5 like Auditing. A switch or equality test therefore cannot
        /// tell an alias from its original.
        /// </summary>
        SettingsSaved = Settings,
        CommunicationsStateChanged = Connection,
        AgentAuditStateChanged = Auditing
    }

    public class CoreStatusMessage : MvxMessage
    {
        private CoreStatusType coreStatus;

        public CoreStatusMessage(object sender, CoreStatusType coreStatus)
            : base(sender)
        {
            this.coreStatus = coreStatus;
        }

        public CoreStatusType CoreStatus
        {
            get { return coreStatus; }
        }
    }


    public class CoreOptionStatusMessage<TParameter> : CoreStatusMessage
    {
        public CoreOptionStatusMessage(object sender, CoreStatusType coreStatus, TParameter option)
            : base(sender, coreStatus)
        {
            this.Option = option;
        }

        public TParameter Option { get; private set; }
    }
}
