using Android.App;
using Android.OS;
using AlveNix.ViewModels.Agent;
using MvvmCross.Droid.Views;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// The home screen for the app start view model; its layout binds status, enrolment and the
    /// account and about commands.
    /// </summary>
    [Activity(
        Label = "AlveNix",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        Theme = "@android:style/Theme.Black.NoTitleBar"
    )]
    public class HomeView : MvxActivity
    {
        public new HomeVM ViewModel
        {
            get { return (HomeVM)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.home);
        }
    }
}
