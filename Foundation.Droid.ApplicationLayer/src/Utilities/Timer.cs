using Foundation.Core.BusinessLayer.Utilities;

namespace Foundation.Droid.ApplicationLayer.Utilities
{
    public class Timer : ITimer
    {
        private readonly System.Timers.Timer _timerInstance;
        private bool _isRunning;

        public Timer()
        {
            _timerInstance = new System.Timers.Timer();
        }

        /// <summary>
        /// The timer fires once: the elapsed handler stops it before running the callback. Interval
        /// is in milliseconds and must be positive for System.Timers.Timer.
        /// </summary>
        public void StartTimer(long interval, System.Action callback)
        {
            _timerInstance.Interval = interval;
            _timerInstance.Enabled = true;

            // The callback is captured in this handler, so RestartTimer reuses the callback from
            // the most recent StartTimer. The handler of an earlier start is removed first, so a
            // start while running leaves only the new callback.
            _timerInstance.Elapsed -= EventHandler;
            EventHandler = (sender, e) => TimerElapsedMethod(sender, e, callback);

            _timerInstance.Elapsed += EventHandler;
            _timerInstance.Start();
            _isRunning = true;
        }

        /// <summary>
        /// Stopping first removes the handler, so adding it again leaves exactly one subscription
        /// and the callback runs once per expiry.
        /// </summary>
        public void RestartTimer(long interval)
        {
            StopTimer();
            _timerInstance.Interval = interval;
            _timerInstance.Elapsed += EventHandler;
            _timerInstance.Enabled = true;
            _timerInstance.Start();
            _isRunning = true;
        }

        public void StopTimer()
        {
            _timerInstance.Elapsed -= EventHandler;
            _timerInstance.Stop();
            _isRunning = false;
        }

        public bool IsTimerRunning()
        {
            return _isRunning;
        }

        /// <summary>
        /// The handler is held here so StopTimer can unsubscribe the same delegate it added.
        /// </summary>
        private event System.Timers.ElapsedEventHandler EventHandler;

        /// <summary>
        /// The callback runs on a thread-pool thread, not the UI thread. The timer is stopped
        /// before the callback, so the callback can start or restart it.
        /// </summary>
        private void TimerElapsedMethod(object source, System.Timers.ElapsedEventArgs e, System.Action callback)
        {
            _isRunning = false;
            StopTimer();
            callback.Invoke();
        }
    }
}
