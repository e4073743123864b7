/*
 * Joins an account from scanned text by passing it to the enrolment service with signature
 * checking on. The view closes before enrolment runs, and any later change event from the service
 * also closes it.
 */
using System;
using System.Threading.Tasks;

namespace AlveNix.ViewModels.Agent
{
    using MvvmCross.Platform.WeakSubscription;
    using AlveNix.Core;

    public class AccountJoinVM : BaseViewModel
    {
        private readonly IEnrolementService enrolementService;

        private MvvmCross.Platform.WeakSubscription.MvxNotifyPropertyChangedEventSubscription enrolementSubscription;

        public AccountJoinVM(IEnrolementService enrolementService)
        {
            this.enrolementService = enrolementService;
            // The field keeps this weak subscription referenced for the life of the view model.
            this.enrolementSubscription = this.enrolementService.WeakSubscribe((s, e) => this.Close());
        }

        public async Task Scanned(string json)
        {
            this.Close();
            await this.enrolementService.Enrole(json, true);
        }
    }
}
