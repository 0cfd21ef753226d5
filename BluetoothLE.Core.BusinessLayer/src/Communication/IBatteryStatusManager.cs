/*
 * Declares the battery contract per ear side: a read of both sides, notification registration and
 * removal per device, and the cached latest values. The invalid level and the low threshold are
 * exposed as properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation.Core.BusinessLayer.Configuration;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Battery level per ear side.
    /// </summary>
    public interface IBatteryStatusManager
    {
        int InvalidBatteryLevel { get; }

        int LowBatteryThreshold { get; }

        Task<Dictionary<EnumEarSide, int>> ReadBatteryStatus();

        Task<bool> RegisterBatteryStatus(IDevice hi);

        Task UnRegisterBatteryStatus(IDevice hi);

        Dictionary<EnumEarSide, int> GetLatestBatteryStatus();
    }
}
