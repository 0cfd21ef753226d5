using System;
using Android.Gms.Location;

namespace BluetoothLE.Droid.ApplicationLayer.Uitilities
{
    /// <summary>
    /// The location status found by a settings check, with the check's result (null after a timeout).
    /// </summary>
    public class CustomEventArguments : EventArgs
    {
        public CustomEventArguments(LocationStatus status, LocationSettingsResult result)
        {
            Status = status;
            Result = result;
        }

        public LocationStatus Status { get; }

        public LocationSettingsResult Result { get; }
    }
}
