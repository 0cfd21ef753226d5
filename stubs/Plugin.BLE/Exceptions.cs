// Stand-in for Plugin.BLE's Plugin.BLE.Abstractions.Exceptions.
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
    /// <summary>
    /// A connection attempt failed.
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public Guid DeviceId { get; }

        public string DeviceName { get; }
    }

    /// <summary>
    /// A characteristic read could not be done.
    /// </summary>
    public class CharacteristicReadException : Exception
    {
        public CharacteristicReadException(string message) : base(message)
        {
        }
    }
}
