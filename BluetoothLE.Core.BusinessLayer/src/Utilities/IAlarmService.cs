using System;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Utilities
{
    /// <summary>
    /// Schedules the platform alarm that drives reconnection polling.
    /// </summary>
    public interface IAlarmService
    {
        void StartAlarm(TimeSpan timeSpan, CustomIntentActions intentAction);

        void StopAlarm();

        bool IsAlarmSet(CustomIntentActions intentActions);
    }
}
