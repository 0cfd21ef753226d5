// Stand-in for Mono.Android's Android.OS: build values, clock, handler, power manager and external storage of the stand-in host.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23
    }

    /// <summary>Values of the device build.</summary>
    public static class Build
    {
        public static string Manufacturer => "StandIn";

        public static string Model => "Host";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkInt;

            /// <summary>Release version names of API levels 21 to 35.</summary>
            private static readonly string[] Releases = { "5.0", "5.1", "6.0", "7.0", "7.1", "8.0", "8.1", "9", "10", "11", "12", "12", "13", "14", "15" };

            public static string Release => Releases[AndroidHost.SdkInt - 21];
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds of the host's clock, the one alarms use.</summary>
        public static long ElapsedRealtime() => AndroidHost.ElapsedRealtime;
    }

    /// <summary>Runs actions later on the main thread.</summary>
    public class Handler : Java.Lang.Object
    {
        private CancellationTokenSource _posts = new CancellationTokenSource();

        /// <summary>Runs the action once on the main thread after delayMillis; Dispose does not stop it.</summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            var posts = _posts;
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => MainThread.Post(() =>
            {
                if (!posts.IsCancellationRequested)
                {
                    action();
                }
            }));
            return true;
        }

        /// <summary>Drops the posts not run yet (only the null token, meaning all of them, is used here).</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            _posts.Cancel();
            _posts = new CancellationTokenSource();
        }
    }

    /// <summary>A key-value bundle (only passed along here).</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public enum WakeLockFlags
    {
        Full = 26
    }

    /// <summary>Hands out wake locks.</summary>
    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        /// <summary>A reference-counted wake lock.</summary>
        public class WakeLock : Java.Lang.Object
        {
            private int _count;

            public bool IsHeld => _count > 0;

            public void Acquire()
            {
                _count++;
                AndroidHost.WakeLocksAcquired++;
            }

            public void Release()
            {
                if (_count == 0)
                {
                    throw new InvalidOperationException("WakeLock under-locked");
                }
                _count--;
            }
        }
    }

    /// <summary>Storage directories; external storage lies under AndroidHost.ExternalStorageRoot.</summary>
    public static class Environment
    {
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(AndroidHost.ExternalStorageRoot, type));
        }
    }
}
