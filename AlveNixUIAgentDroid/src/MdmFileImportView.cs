/*
 * Takes an enrolment file opened from another app and hands its text to the view model for
 * enrolment. On success it sends an ENROLED intent to PushService. The intent filters accept
 * octet-stream files by content or file URI, and application/mdm data by any scheme. NoHistory
 * keeps the screen off the back stack. Any failure while reading or enrolling hides the progress
 * bar and shows the error message in a toast.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlveNix.ViewModels.Agent;
using MvvmCross.Core;
using MvvmCross.Droid.Views;
using Environment = System.Environment;

namespace AlveNix.UI.Agent.Droid
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    [Activity(Label = "Device Enrolment Email", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionEdit }, DataScheme = "content", DataMimeType = "application/octet-stream", Categories = new string[] { Intent.CategoryDefault })]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionEdit }, DataScheme = "file", DataMimeType = "application/octet-stream", Categories = new string[] { Intent.CategoryDefault })]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionEdit }, DataMimeType = "application/mdm", Categories = new string[] { Intent.CategoryDefault })]
    public class MdmFileImportView : MvxActivity
    {
        public new MdmFileImportVM ViewModel
        {
            get { return (MdmFileImportVM) base.ViewModel; }
            set { base.ViewModel = value; }
        }

        // The method is async void, so exceptions escaping the try would not reach a caller; the
        // awaits resume on the UI thread, which the toast and progress bar rely on.
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.mdmfileimport);

            var progressBar = FindViewById<ProgressBar>(Resource.Id.progress);

            var fileUri = Intent.Data;
            if (fileUri != null)
            {
                // clear start intent to prevent re-processing on back
                Intent.SetData(null);

                try
                {
                    // ContentResolver opens both content: and file: URIs, so one path serves both
                    // intent filters.
                    using (var stream = ContentResolver.OpenInputStream(fileUri))
                    using (var reader = new StreamReader(stream))
                    {
                        var contents = await reader.ReadToEndAsync();
                        await ViewModel.Enrole(contents);
                        var pushIntent = new Intent("ENROLED");
                        // Sent only after Enrole completes without throwing.
                        PushService.RunIntentInService(this, pushIntent);
                    }
                }
                catch (System.Exception ex)
                {
                    // The progress bar is hidden only on failure; on success it stays visible.
                    progressBar.Visibility = ViewStates.Gone;
                    Toast.MakeText(this, "Device enrolment cannot continue. '" + ex.Message + "'", ToastLength.Long).Show();
                }
            }
        }
    }
}
