// Stand-in for Mono.Android's Android.App, Android.App.Admin and Android.App.Backup: application, activities,
// services, pending intents, manifest attributes and the device policy manager, as the app calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
        {
            Context = this;
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        // The application context of the process: the Application created last.
        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        // Root of the view tree that SetContentView inflated.
        public View ContentView { get; private set; }

        // Every view of the tree, depth first.
        public IEnumerable<View> Views => ContentView == null ? Enumerable.Empty<View>() : ContentView.SelfAndDescendants();

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public virtual void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(GetType().Assembly, layoutResID);
        }

        public View FindViewById(int id) => Views.FirstOrDefault(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual void Finish()
        {
            IsFinishing = true;
            AndroidHost.FinishHandler?.Invoke(this);
        }
    }

    public class Service : ContextWrapper
    {
    }

    public abstract class IntentService : Service
    {
        protected IntentService()
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        internal void HandleIntent(Intent intent) => OnHandleIntent(intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000
    }

    // Same request code, action and class give the same PendingIntent; UpdateCurrent replaces its extras.
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> all = new List<PendingIntent>();
        private readonly Context context;
        private readonly int requestCode;
        private Intent intent;

        private PendingIntent(Context context, int requestCode, Intent intent)
        {
            this.context = context;
            this.requestCode = requestCode;
            this.intent = new Intent(intent);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                var pending = all.FirstOrDefault(p => p.requestCode == requestCode && p.intent.Action == intent.Action && p.intent.ComponentType == intent.ComponentType);
                if (pending == null)
                {
                    pending = new PendingIntent(context, requestCode, intent);
                    all.Add(pending);
                }
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    pending.intent = new Intent(intent);
                }
                return pending;
            }
        }

        // Broadcasts the kept intent with the extras of fillIn added.
        public void Send(Context context, int code, Intent fillIn)
        {
            var sent = new Intent(intent);
            if (fillIn != null)
            {
                sent.Extras.PutAll(fillIn.Extras);
            }
            this.context.SendBroadcast(sent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool NoHistory { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Resource { get; set; }

        public string Value { get; set; }
    }
}

namespace Android.App.Admin
{
    public enum PasswordQuality
    {
        Unspecified = 0,
        SomethingSimple = 0x10000,
        Alphanumeric = 0x50000,
        Complex = 0x60000
    }

    [Flags]
    public enum ResetPasswordFlags
    {
        None = 0
    }

    [Flags]
    public enum WipeDataFlags
    {
        ExternalStorage = 1
    }

    // Records each policy value per admin component and each lock/wipe/password call. Lock it while reading.
    public class DevicePolicyManager : Java.Lang.Object
    {
        public const string ActionSetNewPassword = "android.app.action.SET_NEW_PASSWORD";

        private readonly HashSet<string> activeAdmins = new HashSet<string>();

        // Admin class name -> policy name (the setter's name without "Set") -> value.
        public Dictionary<string, Dictionary<string, object>> Policies { get; } = new Dictionary<string, Dictionary<string, object>>();

        public List<string> Calls { get; } = new List<string>();

        public bool IsAdminActive(ComponentName admin)
        {
            lock (this)
            {
                return activeAdmins.Contains(admin.ClassName);
            }
        }

        public void SetAdminActive(ComponentName admin, bool active)
        {
            lock (this)
            {
                if (active)
                {
                    activeAdmins.Add(admin.ClassName);
                }
                else
                {
                    activeAdmins.Remove(admin.ClassName);
                }
            }
        }

        public void LockNow() => Record("LockNow");

        public void WipeData(WipeDataFlags flags) => Record("WipeData " + flags);

        // Accepted when the password is as long as the longest minimum length any admin set.
        public bool ResetPassword(string password, ResetPasswordFlags flags)
        {
            lock (this)
            {
                int minimum = Policies.Values.Select(p => p.TryGetValue("PasswordMinimumLength", out var v) ? (int)v : 0).DefaultIfEmpty(0).Max();
                bool accepted = password.Length >= minimum;
                Record("ResetPassword length " + password.Length + " " + flags + (accepted ? " accepted" : " refused"));
                return accepted;
            }
        }

        public void SetCameraDisabled(ComponentName admin, bool disabled) => Set(admin, "CameraDisabled", disabled);

        public void SetMaximumFailedPasswordsForWipe(ComponentName admin, int num) => Set(admin, "MaximumFailedPasswordsForWipe", num);

        public void SetMaximumTimeToLock(ComponentName admin, long timeMs) => Set(admin, "MaximumTimeToLock", timeMs);

        public void SetPasswordExpirationTimeout(ComponentName admin, long timeout) => Set(admin, "PasswordExpirationTimeout", timeout);

        public void SetPasswordHistoryLength(ComponentName admin, int length) => Set(admin, "PasswordHistoryLength", length);

        public void SetPasswordMinimumLength(ComponentName admin, int length) => Set(admin, "PasswordMinimumLength", length);

        public void SetPasswordMinimumNonLetter(ComponentName admin, int length) => Set(admin, "PasswordMinimumNonLetter", length);

        public void SetPasswordMinimumNumeric(ComponentName admin, int length) => Set(admin, "PasswordMinimumNumeric", length);

        public void SetPasswordQuality(ComponentName admin, PasswordQuality quality) => Set(admin, "PasswordQuality", quality);

        public PasswordQuality GetPasswordQuality(ComponentName admin)
        {
            lock (this)
            {
                return Policies.TryGetValue(admin.ClassName, out var values) && values.TryGetValue("PasswordQuality", out var quality) ? (PasswordQuality)quality : PasswordQuality.Unspecified;
            }
        }

        private void Set(ComponentName admin, string policy, object value)
        {
            lock (this)
            {
                if (!Policies.TryGetValue(admin.ClassName, out var values))
                {
                    Policies[admin.ClassName] = values = new Dictionary<string, object>();
                }
                values[policy] = value;
            }
        }

        private void Record(string call)
        {
            lock (this)
            {
                Calls.Add(call);
            }
        }

        // One line per active admin, per policy value and per call, in that order.
        public override string ToString()
        {
            lock (this)
            {
                var text = new StringBuilder();
                foreach (var admin in activeAdmins)
                {
                    text.AppendLine("admin active: " + admin);
                }
                foreach (var admin in Policies)
                {
                    foreach (var policy in admin.Value)
                    {
                        text.AppendLine(admin.Key + " " + policy.Key + " = " + policy.Value);
                    }
                }
                foreach (var call in Calls)
                {
                    text.AppendLine("call: " + call);
                }
                return text.ToString();
            }
        }
    }

    // An ENABLED/DISABLED broadcast flips the admin state of this receiver's class, then calls OnEnabled/OnDisabled.
    public class DeviceAdminReceiver : BroadcastReceiver
    {
        public const string ActionDeviceAdminEnabled = "android.app.action.DEVICE_ADMIN_ENABLED";
        public const string ActionDeviceAdminDisabled = "android.app.action.DEVICE_ADMIN_DISABLED";

        public virtual void OnEnabled(Context context, Intent intent)
        {
        }

        public virtual void OnDisabled(Context context, Intent intent)
        {
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var dpm = (DevicePolicyManager)context.GetSystemService(Context.DevicePolicyService);
            var admin = new ComponentName(context, Java.Lang.Class.FromType(GetType()));
            if (intent.Action == ActionDeviceAdminEnabled)
            {
                dpm.SetAdminActive(admin, true);
                OnEnabled(context, intent);
            }
            else if (intent.Action == ActionDeviceAdminDisabled)
            {
                dpm.SetAdminActive(admin, false);
                OnDisabled(context, intent);
            }
        }
    }
}

namespace Android.App.Backup
{
    // Nothing from this namespace is called; MdmReceiver names it in a using, so it must exist.
    internal static class NamespaceHolder
    {
    }
}
