/*
 * Enrols from imported file contents. It asks to show HomeVM before enrolment runs, and HomeVM
 * refreshes itself when the service raises its change event.
 */
using System;
using System.Threading.Tasks;

namespace AlveNix.ViewModels.Agent
{
    using AlveNix.Core;

    public class MdmFileImportVM : BaseViewModel
    {
        private IEnrolementService enrolementService;

        public MdmFileImportVM(IEnrolementService enrolementService)
        {
            this.enrolementService = enrolementService;
        }

        public async Task Enrole(string json)
        {
            this.ShowViewModel<HomeVM>();
            await this.enrolementService.Enrole(json, true);
        }
    }
}
