// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Text and Android.Text.Style: views inflated from
// the app's layout XML, toasts, spannable text and URL spans, as the app calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        // The layout element's attributes by their name as written, e.g. "android:id", "local:MvxBind".
        public IDictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public event EventHandler Click;

        public bool PerformClick()
        {
            var handler = Click;
            if (handler == null)
            {
                return false;
            }
            handler(this, EventArgs.Empty);
            return true;
        }

        internal virtual IEnumerable<View> SelfAndDescendants()
        {
            yield return this;
        }
    }

    public class ViewGroup : View
    {
        public IList<View> Children { get; } = new List<View>();

        internal override IEnumerable<View> SelfAndDescendants() => Children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        // Screen size in pixels; the host may change it.
        public int Width { get; set; } = 720;

        public int Height { get; set; } = 1280;

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Width;
            outMetrics.HeightPixels = Height;
        }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    // Reads Resources/layout/<name>.xml beside the app assembly, <name> being the Resource.Layout field of the id.
    // An element becomes the Android.Widget/Android.Views class of its name, else a ViewGroup when it has children,
    // else a View. Ids resolve through the app's Resource.Id fields; "@string/..." texts are not resolved.
    internal static class LayoutInflater
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static View Inflate(Assembly app, int layoutId)
        {
            var resource = app.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            var layout = resource.GetNestedType("Layout").GetFields().FirstOrDefault(f => (int)f.GetValue(null) == layoutId)
                ?? throw new ArgumentException("No layout has the id " + layoutId);
            var file = Path.Combine(Path.GetDirectoryName(app.Location), "Resources", "layout", layout.Name + ".xml");
            return Build(XDocument.Load(file).Root, resource);
        }

        private static View Build(XElement element, Type resource)
        {
            var name = element.Name.LocalName;
            var type = typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null || !typeof(View).IsAssignableFrom(type))
            {
                type = element.HasElements ? typeof(ViewGroup) : typeof(View);
            }
            var view = (View)Activator.CreateInstance(type);
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var prefix = element.GetPrefixOfNamespace(attribute.Name.Namespace);
                view.Attributes[prefix == null ? attribute.Name.LocalName : prefix + ":" + attribute.Name.LocalName] = attribute.Value;
            }

            var id = (string)element.Attribute(android + "id");
            var idField = id == null ? null : resource.GetNestedType("Id")?.GetField(id.Substring(id.IndexOf('/') + 1));
            if (idField != null)
            {
                view.Id = (int)idField.GetValue(null);
            }
            var visibility = (string)element.Attribute(android + "visibility");
            if (visibility != null)
            {
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            }
            if (view is TextView textView)
            {
                var autoLink = (string)element.Attribute(android + "autoLink") ?? string.Empty;
                textView.AutoLinkWeb = autoLink.Contains("web") || autoLink.Contains("all");
                textView.SetText((string)element.Attribute(android + "text"));
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.Children.Add(Build(child, resource));
                }
            }
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        private static readonly Regex webUrl = new Regex("(https?://|www\\.)[^\\s<>\"]+", RegexOptions.IgnoreCase);
        private string text = string.Empty;
        private SpannableString spanned;

        internal bool AutoLinkWeb { get; set; }

        public string Text
        {
            get => text;
            set => SetText(value);
        }

        // A SpannableString with a URLSpan over each link when the text has links, else the plain text.
        public Java.Lang.ICharSequence TextFormatted => spanned ?? (Java.Lang.ICharSequence)new Java.Lang.String(text);

        // With autoLink web, every web address in the text gets a URLSpan.
        internal void SetText(string value)
        {
            value = value ?? string.Empty;
            var links = new List<(URLSpan Span, int Start, int End)>();
            if (AutoLinkWeb)
            {
                foreach (Match match in webUrl.Matches(value))
                {
                    var url = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
                    links.Add((new URLSpan(url), match.Index, match.Index + match.Length));
                }
            }
            text = value;
            spanned = null;
            if (links.Count > 0)
            {
                spanned = new SpannableString(value);
                foreach (var link in links)
                {
                    spanned.SetSpan(link.Span, link.Start, link.End, SpanTypes.ExclusiveExclusive);
                }
            }
        }
    }

    public class Button : TextView
    {
    }

    public class ProgressBar : View
    {
    }

    public enum ToastLength
    {
        Long = 1
    }

    // Show prints "Toast: <text>" and keeps the text in LastText.
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static string LastText { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            LastText = text;
            Console.WriteLine("Toast: " + text);
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);

        int GetSpanStart(Java.Lang.Object tag);

        int GetSpanEnd(Java.Lang.Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);

        void RemoveSpan(Java.Lang.Object what);
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string source)
        {
            text = source;
        }

        public int Length() => text.Length;

        // Spans of the given class (or a subclass) that overlap start..end.
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) =>
            spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.IsInstance(s.What))).Select(s => s.What).ToArray();

        public int GetSpanStart(Java.Lang.Object tag)
        {
            int index = spans.FindIndex(s => s.What == tag);
            return index < 0 ? -1 : spans[index].Start;
        }

        public int GetSpanEnd(Java.Lang.Object tag)
        {
            int index = spans.FindIndex(s => s.What == tag);
            return index < 0 ? -1 : spans[index].End;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end < start || end > text.Length)
            {
                throw new IndexOutOfRangeException("Span " + start + ".." + end + " outside 0.." + text.Length);
            }
            RemoveSpan(what);
            spans.Add((what, start, end));
        }

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => s.What == what);

        public override string ToString() => text;
    }

    public class TextPaint : Java.Lang.Object
    {
        public bool UnderlineText { get; set; }
    }
}

namespace Android.Text.Style
{
    public class URLSpan : Java.Lang.Object
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }

        // Links draw underlined.
        public virtual void UpdateDrawState(TextPaint ds)
        {
            ds.UnderlineText = true;
        }
    }
}
