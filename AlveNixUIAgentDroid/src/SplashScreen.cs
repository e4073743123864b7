using Android.App;
using MvvmCross.Droid.Views;

namespace AlveNix.UI.Agent.Droid
{
    /// <summary>
    /// The launcher: runs the setup and shows the app's first view model.
    /// </summary>
    [Activity(Label = "AlveNix", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
    }
}
