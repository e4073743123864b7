/*
 * Scans an enrolment barcode with ZXing when the button is pressed, hands the decoded text to the
 * view model's Scanned method, then starts PushService with an "ENROLED" intent so the account is
 * updated in the background. Any exception from the scan or from Scanned is logged and shown as a
 * long toast.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AlveNix.ViewModels.Agent;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using ZXing.Mobile;
using Android.Widget;
using MvvmCross.Platform.Platform;

namespace AlveNix.UI.Agent.Droid
{
    [Activity(Label = "Device Enrolment Scan",
        ScreenOrientation = ScreenOrientation.Portrait,
        NoHistory = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class AccountJoinView : MvxActivity
    {
        public new AccountJoinVM ViewModel
        {
            // The cast throws if the base view model is some other type.
            get { return (AccountJoinVM) base.ViewModel; }
            set { base.ViewModel = value; }
        }

        private Button buttonScanDefaultView;
        MobileBarcodeScanner scanner;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AccountJoinView);

            scanner = new MobileBarcodeScanner();

            buttonScanDefaultView = FindViewById<Button>(Resource.Id.buttonScanDefaultView);
            buttonScanDefaultView.Click += async delegate
            {
                try
                {
                    scanner.UseCustomOverlay = false;

                    var result = await scanner.Scan();
                    // A null result means no code was returned, so neither the view model nor the
                    // service is called.
                    if (result != null)
                    {
                        await ViewModel.Scanned(result.Text);
                        // PushService.OnHandleIntent matches this action string to run the account
                        // update, and RunIntentInService takes a wake lock that the service
                        // releases.
                        Intent enroledIntent = new Intent("ENROLED");
                        PushService.RunIntentInService(this, enroledIntent);
                    }
                }
                catch (Exception ex)
                {
                    MvxTrace.Error("Scan " + ex.Message);
                    Toast.MakeText(this, "Device enrolment cannot continue. '" + ex.Message + "'", ToastLength.Long).Show();
                }
            };
        }
    }
}
