// Stand-in for Mono.Android's Android.Preferences, Android.Runtime and Android.Util.
using System;
using Android.Content;
using Android.Host;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>The application's one default preference store.</summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => AndroidHost.Preferences;
    }
}

namespace Android.Runtime
{
    /// <summary>Marks a generated resource class; metadata only.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; set; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids need no update here.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>Writes log lines to the console.</summary>
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }
    }

    /// <summary>Display metrics (only passed along here).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
    }
}
