// Stand-in for Mono.Android's Android.App: application, pending intents, alarms and intent services run by the stand-in host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;

namespace Android.App
{
    /// <summary>The application; the newest one is the host's application context.</summary>
    public class Application : Context
    {
        public Application()
        {
            AndroidHost.Application = this;
        }

        public virtual void OnCreate()
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000
    }

    /// <summary>
    /// An intent to send later. Android's identity applies: kind, request code and Intent.FilterEquals
    /// (extras do not count); equal requests give the same instance.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Registry = new List<PendingIntent>();

        private readonly bool _isService;
        private readonly int _requestCode;
        private readonly Intent _intent;

        private PendingIntent(bool isService, int requestCode, Intent intent)
        {
            _isService = isService;
            _requestCode = requestCode;
            _intent = new Intent(intent);
        }

        internal bool IsCancelled { get; private set; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(false, requestCode, intent, flags);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(true, requestCode, intent, flags);
        }

        /// <summary>Cancels it: later sends do nothing and lookups no longer find it.</summary>
        public void Cancel()
        {
            lock (Registry)
            {
                IsCancelled = true;
                Registry.Remove(this);
            }
        }

        /// <summary>Drops it from the registry, as Android frees a record nobody holds any longer.</summary>
        internal void Release()
        {
            lock (Registry)
            {
                Registry.Remove(this);
            }
        }

        internal static void Clear()
        {
            lock (Registry)
            {
                Registry.Clear();
            }
        }

        /// <summary>Sends a copy of the intent (with the given extra); the task ends when it has been handled.</summary>
        internal Task Send(string extraName = null, object extra = null)
        {
            if (IsCancelled)
            {
                return Task.CompletedTask;
            }
            var intent = new Intent(_intent);
            if (extraName != null)
            {
                intent.PutObjectExtra(extraName, extra);
            }
            if (_isService)
            {
                return IntentService.Start(intent);
            }
            if (intent.Component == null)
            {
                AndroidHost.SendBroadcast(intent);
                return Task.CompletedTask;
            }
            // A receiver named by its class is created anew for each broadcast.
            return MainThread.Run(() =>
                ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(AndroidHost.Application, intent));
        }

        private static PendingIntent Get(bool isService, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Registry)
            {
                var existing = Registry.Find(p => p._isService == isService && p._requestCode == requestCode && p._intent.FilterEquals(intent));
                if (flags.HasFlag(PendingIntentFlags.NoCreate))
                {
                    return existing;
                }
                if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent))
                {
                    existing.Cancel();
                    existing = null;
                }
                if (existing != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    {
                        existing._intent.ReplaceExtras(intent);
                    }
                    return existing;
                }
                var created = new PendingIntent(isService, requestCode, intent);
                Registry.Add(created);
                return created;
            }
        }
    }

    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2
    }

    /// <summary>
    /// One-shot alarms. The host delivers the due ones (AndroidHost.FireDueAlarms / AdvanceClock).
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<Alarm> _alarms = new List<Alarm>();

        /// <summary>Sends the pending intent once SystemClock.ElapsedRealtime() reaches triggerAtMillis.</summary>
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Add(new Alarm { TriggerAt = triggerAtMillis, Operation = operation });
        }

        /// <summary>Sends the pending intent once the wall clock (ms since 1970) reaches info.TriggerTime.</summary>
        public void SetAlarmClock(AlarmClockInfo info, PendingIntent operation)
        {
            Add(new Alarm { TriggerAt = info.TriggerTime, IsWallClock = true, Operation = operation });
        }

        /// <summary>Removes the alarms whose pending intent equals operation.</summary>
        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                _alarms.RemoveAll(a => a.Operation == operation);
            }
        }

        /// <summary>
        /// Takes the alarms that are due and sends their pending intents, which the alarm then no longer
        /// holds (so GetBroadcast with NoCreate finds them no more); returns how many were sent.
        /// </summary>
        internal int FireDue(long elapsedRealtime)
        {
            List<Alarm> due;
            lock (_alarms)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                due = _alarms.FindAll(a => a.TriggerAt <= (a.IsWallClock ? now : elapsedRealtime) && !a.Operation.IsCancelled);
                _alarms.RemoveAll(a => due.Contains(a) || a.Operation.IsCancelled);
            }
            due.ForEach(a => a.Operation.Release());
            Task.WaitAll(due.ConvertAll(a => a.Operation.Send()).ToArray());
            return due.Count;
        }

        private void Add(Alarm alarm)
        {
            Cancel(alarm.Operation);
            lock (_alarms)
            {
                _alarms.Add(alarm);
            }
        }

        private class Alarm
        {
            public long TriggerAt;
            public bool IsWallClock;
            public PendingIntent Operation;
        }

        /// <summary>An alarm-clock entry: its wall-clock trigger time.</summary>
        public class AlarmClockInfo : Java.Lang.Object
        {
            public AlarmClockInfo(long triggerTime, PendingIntent showIntent)
            {
                TriggerTime = triggerTime;
            }

            public long TriggerTime { get; }
        }
    }

    /// <summary>
    /// A service that handles its intents one by one on a worker thread: created with OnCreate when an
    /// intent arrives while none runs, and stopped when its queue is empty.
    /// </summary>
    public abstract class IntentService : Context
    {
        private static readonly Dictionary<Type, IntentService> Running = new Dictionary<Type, IntentService>();

        private readonly Queue<(Intent Intent, TaskCompletionSource<bool> Done)> _queue = new Queue<(Intent, TaskCompletionSource<bool>)>();

        protected IntentService(string name)
        {
        }

        public virtual void OnCreate()
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        /// <summary>Queues the intent for the service its component names; the task ends when it has been handled.</summary>
        internal static Task Start(Intent intent)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            IntentService service;
            bool created = false;
            lock (Running)
            {
                if (!Running.TryGetValue(intent.Component, out service))
                {
                    service = (IntentService)Activator.CreateInstance(intent.Component);
                    Running[intent.Component] = service;
                    created = true;
                }
                service._queue.Enqueue((intent, done));
            }
            if (created)
            {
                MainThread.Run(service.OnCreate).ContinueWith(_ => service.Work());
            }
            return done.Task;
        }

        private void Work()
        {
            while (true)
            {
                (Intent Intent, TaskCompletionSource<bool> Done) next;
                lock (Running)
                {
                    if (_queue.Count == 0)
                    {
                        Running.Remove(GetType());
                        return;
                    }
                    next = _queue.Dequeue();
                }
                try
                {
                    OnHandleIntent(next.Intent);
                    next.Done.SetResult(true);
                }
                catch (Exception e)
                {
                    next.Done.SetException(e);
                }
            }
        }
    }

    /// <summary>Manifest metadata of a service; nothing at run time.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }
}
