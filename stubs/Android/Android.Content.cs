// Stand-in for Mono.Android's Android.Content: contexts, intents and broadcast receivers run by the stand-in host.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;

namespace Android.Content
{
    /// <summary>Access to the application's environment.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string PowerService = "power";
        public const string ConnectivityService = "connectivity";

        public string PackageName => AndroidHost.PackageName;

        public PackageManager PackageManager => AndroidHost.PackageManager;

        public Resources Resources => AndroidHost.Resources;

        /// <summary>"alarm", "power" and "connectivity" give the host's managers; other names give null.</summary>
        public Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);

        /// <summary>Later broadcasts whose action the filter names reach the receiver on the main thread.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AndroidHost.RegisterReceiver(this, receiver, filter);
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            AndroidHost.UnregisterReceiver(receiver);
        }

        /// <summary>Sends the intent to every registered receiver whose filter matches.</summary>
        public void SendBroadcast(Intent intent)
        {
            AndroidHost.SendBroadcast(intent);
        }

        /// <summary>Throws ActivityNotFoundException unless the host handles the intent's URI scheme.</summary>
        public void StartActivity(Intent intent)
        {
            AndroidHost.StartActivity(intent);
        }
    }

    /// <summary>An operation to perform: action, data, target component and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Component = other.Component;
            Flags = other.Flags;
            foreach (var extra in other._extras)
            {
                _extras[extra.Key] = extra.Value;
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; }

        /// <summary>The class the intent is addressed to, or null.</summary>
        public Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        internal void PutObjectExtra(string name, object value)
        {
            _extras[name] = value;
        }

        internal object GetObjectExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value : null;
        }

        internal void ReplaceExtras(Intent other)
        {
            _extras.Clear();
            foreach (var extra in other._extras)
            {
                _extras[extra.Key] = extra.Value;
            }
        }

        /// <summary>Android's intent identity: action, data and component; extras do not count.</summary>
        public bool FilterEquals(Intent other)
        {
            return other != null && Action == other.Action && Component == other.Component
                   && Data?.ToString() == other.Data?.ToString();
        }
    }

    /// <summary>The actions a registered receiver wants.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        internal bool Matches(Intent intent) => _actions.Contains(intent.Action);
    }

    /// <summary>Receives broadcast intents.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Manifest metadata of a receiver; nothing at run time.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearWhenTaskReset = 0x00080000,
        MultipleTask = 0x08000000,
        NoHistory = 0x40000000
    }

    /// <summary>Thrown when no activity handles an intent.</summary>
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>A key-value store of the application.</summary>
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);

        bool Contains(string key);
    }

    /// <summary>Changes to shared preferences, stored on Apply.</summary>
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        void Apply();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    /// <summary>Information about installed packages.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Gives the host application's package info.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = AndroidHost.VersionName };
        }
    }

    /// <summary>Information about a package.</summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The application's resources: its current configuration.</summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>The live configuration, the same instance each time.</summary>
        public Configuration Configuration { get; } = new Configuration();

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            Configuration.Locale = config.Locale;
        }
    }

    /// <summary>Device configuration: its locale.</summary>
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }
}
