/*
 * Empty view model for the about screen, opened by HomeVM's AboutCommand.
 */
namespace AlveNix.ViewModels.Agent
{
    using AlveNix.Core;

    public class AboutVM : BaseViewModel
    {
    }
}
