/*
 * Schedules, cancels and checks one-shot alarms that broadcast a CustomIntentActions value to
 * BleBroadcastReceiver. Every pending intent here uses request code 1 and the action's name.
 * StartAlarm and IsAlarmSet for the same action therefore refer to one pending intent, and a new
 * StartAlarm replaces the earlier one through CancelCurrent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Utilities;
using Foundation.Core.BusinessLayer.Configuration;
using System;
using Autofac;

namespace BluetoothLE.Droid.ApplicationLayer.Manager
{
    public class AlarmService : IAlarmService
    {
        public void StartAlarm(TimeSpan timeSpan, CustomIntentActions intentAction)
        {
            // Trigger time is counted in milliseconds since boot. For example, 30 seconds added to
            // an uptime of 1,000,000 ms gives 1,030,000.
            long triggerAtMillis = (long)timeSpan.TotalMilliseconds + SystemClock.ElapsedRealtime();

            var intentService = new Intent((Context)AppData.Context,typeof(BleBroadcastReceiver));
            intentService.SetAction(intentAction.ToString());

            var pendingIntent = PendingIntent.GetBroadcast((Context)AppData.Context, 1, intentService, PendingIntentFlags.CancelCurrent);
            AlarmManager alarm = (AlarmManager)((Context)AppData.Context).GetSystemService(Context.AlarmService);
            // From Android M on, SetExactAndAllowWhileIdle lets the alarm fire during Doze. Older
            // versions use an alarm-clock entry instead, which also fires exactly but takes wall-clock time.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                alarm.SetExactAndAllowWhileIdle(AlarmType.ElapsedRealtimeWakeup, triggerAtMillis, pendingIntent);
            }
            else
            {
                alarm.SetAlarmClock(new AlarmManager.AlarmClockInfo(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)timeSpan.TotalMilliseconds, pendingIntent), pendingIntent);
            }


        }

        /// <summary>
        /// Cancels only the reconnection-polling alarm, whatever other actions were scheduled. Both
        /// the alarm and the pending intent are cancelled, so IsAlarmSet for that action returns
        /// false afterwards.
        /// </summary>
        public void StopAlarm()
        {
            // Intent filtering ignores extras but does compare actions, so the intent carries the
            // action StartAlarm is given for reconnection polling.
            Intent intent = new Intent((Context)AppData.Context, typeof(BleBroadcastReceiver)).SetAction(CustomIntentActions.ReconnectionPolling.ToString());
            var pendingIntent = PendingIntent.GetBroadcast((Context)AppData.Context, 1, intent, PendingIntentFlags.CancelCurrent);
            AlarmManager alarm = (AlarmManager)((Context)AppData.Context).GetSystemService(Context.AlarmService);
            alarm.Cancel(pendingIntent);
            pendingIntent.Cancel();
        }

        /// <summary>
        /// NoCreate returns null instead of creating a pending intent, so the result tells whether
        /// one with this action still exists. It can stay true after the alarm fires, since firing
        /// does not cancel the pending intent.
        /// </summary>
        public bool IsAlarmSet(CustomIntentActions intentActions)
        {
            Intent intent = new Intent((Context)AppData.Context, typeof(BleBroadcastReceiver)).SetAction(intentActions.ToString());
            var pendingIntent = PendingIntent.GetBroadcast((Context)AppData.Context, 1, intent, PendingIntentFlags.NoCreate);
            return pendingIntent != null;
        }
    }
}
