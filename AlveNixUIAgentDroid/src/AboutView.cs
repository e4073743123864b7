/*
 * Shows the About screen and removes the underline from any links in its text. After the layout is
 * inflated, the text of the aboutWebText view is scanned. Each URLSpan in it is swapped for a
 * URLSpanNoUnderline over the same range. Those spans draw like a normal link except for the
 * underline. GetEnumerable lets Java enumerations be used in LINQ; PlatformInformation uses it.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using AlveNix.ViewModels.Agent;
using MvvmCross.Core;
using MvvmCross.Droid.Views;

namespace AlveNix.UI.Agent.Droid
{
    [Activity(
        Label = "About",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        Theme = "@android:style/Theme.Black.NoTitleBar"
    )]
    public class AboutView : MvxActivity
    {
        public new AboutVM ViewModel
        {
            get { return (AboutVM)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout must be set before FindViewById, otherwise the lookup returns null.
            SetContentView(Resource.Layout.about);

            var textView = FindViewById<TextView>(Resource.Id.aboutWebText);
            if (textView != null)
            {
                // Only text that is a SpannableString is changed; other kinds of formatted text,
                // or none at all, leave the links as they are.
                var text = textView.TextFormatted as SpannableString;
                if (text != null)
                    text.RemoveUnderlines();
            }
        }
    }

    // Derieve from URLSpan so that we can override the display properties to remove the underline
    public class URLSpanNoUnderline : URLSpan
    {
        public URLSpanNoUnderline(string url) : base(url)
        {
        }

        /// <summary>
        /// The base call applies the normal link style and turns the underline on, so the flag must
        /// be cleared after it.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds)
        {
            base.UpdateDrawState(ds);
            ds.UnderlineText = false;
        }
    }

    // Spannable helper class (used to remove underlined links for AboutView)
    public static class Extensions
    {
        public static void RemoveUnderlines(this ISpannable spannable)
        {
            // The throwaway URLSpan exists only to get its Java class, so that every URLSpan over
            // the whole text is collected into an array before the loop changes the text.
            var spans = spannable.GetSpans(0,
                spannable.Length(),
                new URLSpan(string.Empty).Class);

            foreach (var span in spans)
            {
                var urlSpan = (URLSpan)span;
                int start = spannable.GetSpanStart(urlSpan);
                int end = spannable.GetSpanEnd(urlSpan);
                spannable.RemoveSpan(urlSpan);

                // Create the one with no underline
                urlSpan = new URLSpanNoUnderline(urlSpan.URL);
                // The new span keeps the old URL and the old start and end, so only the drawing
                // changes; 0 is passed as the span flags.
                spannable.SetSpan(urlSpan, start, end, 0);
            }
        }

        /// <summary>
        /// This is lazy and consumes the enumeration once; any element that is not a T comes out as
        /// null.
        /// </summary>
        public static IEnumerable<T> GetEnumerable<T>(this Java.Util.IEnumeration enumeration) where T : class
        {
            while (enumeration.HasMoreElements)
            {
                yield return enumeration.NextElement() as T;
            }
        }
    }
}
