using System;

namespace BluetoothLE.Core.BusinessLayer.Utilities
{
    /// <summary>
    /// Small helpers for the BLE layer.
    /// </summary>
    public class BleUtilities
    {
        /// <summary>
        /// Whole seconds from one time to another; negative when to is earlier.
        /// </summary>
        public int DifferenceInSeconds(DateTime from, DateTime to)
        {
            return (int)(to - from).TotalSeconds;
        }
    }
}
