/*
 * Shows the enrolled account and profile names for display, reading them from the shared settings
 * on every get instead of caching them.
 */
namespace AlveNix.ViewModels.Agent
{
    using AlveNix.Core;

    public class AccountInfoVM : BaseViewModel
    {
        private DorlaRixBackend.Portable.ISettings settings;
          
        public AccountInfoVM(DorlaRixBackend.Portable.ISettings settings)
        {
            this.settings = settings;
        }
        #region Properties

        public string AccountName
        {
            get
            {
                // A null name comes back as a single space, not null.
                return this.settings.AccountName ?? " "; 
            }
        }

        public string ProfileName
        {
            get
            {
                return this.settings.ProfileName ?? " "; 
            }
        }

        #endregion
    }
}
