/*
 * Shows account information in an MvvmCross activity that inflates the accountInfo layout, locked
 * to portrait.
 */
using Android.App;
using Android.OS;
using AlveNix.ViewModels.Agent;
using MvvmCross.Core;
using MvvmCross.Droid.Views;

namespace AlveNix.UI.Agent.Droid
{
    [Activity(
        Label = "Account Information",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        Theme = "@android:style/Theme.Black.NoTitleBar"
    )]
    public class AccountInfoView : MvxActivity
    {
        /// <summary>
        /// The getter casts the base view model, so a view model that is not an AccountInfoVM
        /// throws InvalidCastException.
        /// </summary>
        public new AccountInfoVM ViewModel
        {
            get { return (AccountInfoVM)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.accountInfo);
        }
    }
}
