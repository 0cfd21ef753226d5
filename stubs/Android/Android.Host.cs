// Stand-in host for the Mono.Android stand-in: plays the Android system (clock, broadcasts, alarms, services, settings).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Net;
using Android.OS;

namespace Android.Host
{
    /// <summary>Host control: the state the stand-in Android system answers from, and the events it delivers.</summary>
    public static class AndroidHost
    {
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers =
            new List<(Context, BroadcastReceiver, IntentFilter)>();
        private static Stopwatch _clock;
        private static long _clockAdvance;
        private static AlarmManager _alarmManager;
        private static PowerManager _powerManager;

        static AndroidHost()
        {
            Reset(Path.Combine(Path.GetTempPath(), "android-host"));
        }

        /// <summary>The application context: the newest Application created.</summary>
        public static Application Application { get; internal set; }

        /// <summary>Folder of the application's own files (shared preferences).</summary>
        public static string FilesRoot { get; private set; }

        /// <summary>Folder that stands for external storage; Reset sets it to FilesRoot/external.</summary>
        public static string ExternalStorageRoot { get; set; }

        public static string PackageName { get; set; } = "com.example.hearingremote";

        public static string VersionName { get; set; } = "1.0.0";

        /// <summary>Build.VERSION.SdkInt; Reset sets 33.</summary>
        public static int SdkInt { get; private set; }

        public static bool NetworkConnected { get; private set; }

        /// <summary>The location setting: true = on, false = off (resolution required), null = cannot be changed.</summary>
        public static bool? LocationEnabled { get; private set; }

        /// <summary>Whether GoogleApiClient.Connect succeeds.</summary>
        public static bool PlayServicesAvailable { get; set; }

        /// <summary>Status code answered to activity-update requests and removals (0 = success).</summary>
        public static int ActivityRecognitionStatusCode { get; set; }

        /// <summary>URI schemes some activity handles; StartActivity throws ActivityNotFoundException for others.</summary>
        public static ISet<string> ActivitySchemes { get; private set; }

        /// <summary>Intents of the activities started.</summary>
        public static IList<Intent> StartedActivities { get; private set; }

        /// <summary>How many wake locks were acquired.</summary>
        public static int WakeLocksAcquired { get; internal set; }

        public static PackageManager PackageManager { get; private set; }

        public static Resources Resources { get; private set; }

        internal static ConnectivityManager ConnectivityManager { get; private set; }

        internal static PreferenceStore Preferences { get; private set; }

        internal static List<PendingIntent> ActivityUpdates { get; private set; }

        internal static List<GoogleApiClient> ApiClients { get; private set; }

        internal static long ElapsedRealtime => _clock.ElapsedMilliseconds + _clockAdvance;

        /// <summary>Starts a fresh system whose files live under filesRoot; creates a plain Application as context.</summary>
        public static void Reset(string filesRoot)
        {
            lock (Receivers)
            {
                Receivers.Clear();
            }
            PendingIntent.Clear();
            FilesRoot = filesRoot;
            // Xamarin.Android maps SpecialFolder.Personal to the app's files folder; .NET on Linux maps
            // it to $HOME/Documents (empty when missing), so the host points it under filesRoot.
            System.Environment.SetEnvironmentVariable("HOME", filesRoot);
            Directory.CreateDirectory(Path.Combine(filesRoot, "Documents"));
            ExternalStorageRoot = Path.Combine(filesRoot, "external");
            SdkInt = 33;
            NetworkConnected = true;
            LocationEnabled = true;
            PlayServicesAvailable = true;
            ActivityRecognitionStatusCode = CommonStatusCodes.Success;
            ActivitySchemes = new HashSet<string> { "http", "https" };
            StartedActivities = new List<Intent>();
            WakeLocksAcquired = 0;
            PackageManager = new PackageManager();
            Resources = new Resources();
            Resources.Configuration.Locale = new Java.Util.Locale("en");
            ConnectivityManager = new ConnectivityManager();
            Preferences = new PreferenceStore(Path.Combine(filesRoot, "shared_prefs", "preferences.json"));
            ActivityUpdates = new List<PendingIntent>();
            ApiClients = new List<GoogleApiClient>();
            _alarmManager = new AlarmManager();
            _powerManager = new PowerManager();
            _clock = Stopwatch.StartNew();
            _clockAdvance = 0;
            Application = new Application();
        }

        public static void SetSdkInt(int sdkInt)
        {
            SdkInt = sdkInt;
        }

        public static void SetNetworkConnected(bool connected)
        {
            NetworkConnected = connected;
        }

        public static void SetLocationEnabled(bool? enabled)
        {
            LocationEnabled = enabled;
        }

        /// <summary>Moves the elapsed-realtime clock forward and delivers the alarms then due; returns how many.</summary>
        public static int AdvanceClock(long millis)
        {
            Interlocked.Add(ref _clockAdvance, millis);
            return FireDueAlarms();
        }

        /// <summary>Delivers the due alarms and waits until their receivers have run; returns how many.</summary>
        public static int FireDueAlarms()
        {
            return _alarmManager.FireDue(ElapsedRealtime);
        }

        /// <summary>
        /// Reports a detected activity (DetectedActivity type and confidence) to every pending intent
        /// registered for activity updates, and waits until the services have handled it.
        /// </summary>
        public static void ReportActivity(int type, int confidence)
        {
            var result = new ActivityRecognitionResult(new List<DetectedActivity> { new DetectedActivity(type, confidence) },
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ElapsedRealtime);
            List<PendingIntent> targets;
            lock (ActivityUpdates)
            {
                targets = new List<PendingIntent>(ActivityUpdates);
            }
            Task.WaitAll(targets.ConvertAll(p => p.Send(ActivityRecognitionResult.ExtraName, result)).ToArray());
        }

        /// <summary>Suspends every connected GoogleApiClient (cause 1 = service disconnected, 2 = network lost).</summary>
        public static void SuspendApiClients(int cause)
        {
            List<GoogleApiClient> clients;
            lock (ApiClients)
            {
                clients = ApiClients.FindAll(c => c.IsConnected);
            }
            clients.ForEach(c => c.Suspend(cause));
        }

        /// <summary>Waits until the main thread has nothing left to run (except delayed posts not yet due).</summary>
        public static void WaitForMainThread()
        {
            MainThread.WaitForIdle();
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.AlarmService: return _alarmManager;
                case Context.PowerService: return _powerManager;
                case Context.ConnectivityService: return ConnectivityManager;
                default: return null;
            }
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add((context, receiver, filter));
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Delivers the intent on the main thread to each registered receiver whose filter matches.</summary>
        internal static void SendBroadcast(Intent intent)
        {
            lock (Receivers)
            {
                foreach (var registration in Receivers.FindAll(r => r.Filter.Matches(intent)))
                {
                    MainThread.Post(() => registration.Receiver.OnReceive(registration.Context, intent));
                }
            }
        }

        internal static void StartActivity(Intent intent)
        {
            var scheme = intent.Data?.Scheme;
            if (scheme == null || !ActivitySchemes.Contains(scheme))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Data);
            }
            StartedActivities.Add(intent);
        }
    }

    /// <summary>The application's main thread: runs posted actions one by one.</summary>
    internal static class MainThread
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Thread Looper = StartLooper();

        /// <summary>Runs the action later on the main thread; an exception is printed as Android's crash log.</summary>
        public static void Post(Action action)
        {
            Queue.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main " + e);
                }
            });
        }

        /// <summary>Runs the action on the main thread (at once when called there); the task carries its outcome.</summary>
        public static Task Run(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action work = () =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            };
            if (Thread.CurrentThread == Looper)
            {
                work();
            }
            else
            {
                Queue.Add(work);
            }
            return done.Task;
        }

        public static void WaitForIdle()
        {
            do
            {
                Run(() => { }).Wait();
            }
            while (Queue.Count > 0);
        }

        private static Thread StartLooper()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in Queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
            return thread;
        }
    }

    /// <summary>The default shared preferences, kept in memory and written to a JSON file on Apply.</summary>
    internal sealed class PreferenceStore : ISharedPreferences
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public PreferenceStore(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public string GetString(string key, string defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : defValue;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly PreferenceStore _store;
            private readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

            public Editor(PreferenceStore store)
            {
                _store = store;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public void Apply()
            {
                lock (_store._values)
                {
                    foreach (var change in _changes)
                    {
                        if (change.Value == null)
                        {
                            _store._values.Remove(change.Key);
                        }
                        else
                        {
                            _store._values[change.Key] = change.Value;
                        }
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_store._path));
                    File.WriteAllText(_store._path, JsonSerializer.Serialize(_store._values));
                }
            }
        }
    }
}
