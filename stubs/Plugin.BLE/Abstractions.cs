// Stand-in for Plugin.BLE's Plugin.BLE.Abstractions types: device state, connect parameters, advertisement records.

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        /// <summary>Linked at system level, but without a GATT of this object.</summary>
        Limited
    }

    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect = false)
        {
            AutoConnect = autoConnect;
        }

        /// <summary>When true the connect waits, without a time limit, until the device is in range.</summary>
        public bool AutoConnect { get; }
    }

    /// <summary>
    /// Advertisement data types; the values are the Bluetooth assigned numbers.
    /// </summary>
    public enum AdvertisementRecordType
    {
        UuidsIncomplete128Bit = 0x06,
        CompleteLocalName = 0x09,
        ManufacturerSpecificData = 0xFF
    }

    /// <summary>
    /// One parsed record of a scan response; UUID records hold the UUID in text byte order.
    /// </summary>
    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }

        public byte[] Data { get; }
    }
}
