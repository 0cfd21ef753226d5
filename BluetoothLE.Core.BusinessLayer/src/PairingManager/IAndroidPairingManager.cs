/*
 * Declares Android pairing: GetDiscoveredDevices lists DiscoveredHi entries, Pair takes a selected
 * discovered device id, and both Pair and Repair return an EnumBlePairingStatus, while Unpair
 * returns none.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation.Core.BusinessLayer.Configuration;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.PairingManager
{
    /// <summary>
    /// Android discovery, bonding and pairing of hearing instruments.
    /// </summary>
    public interface IAndroidPairingManager
    {
        IList<IDevice> GetDevicesToBeConnected(EnumEarSide earSide = EnumEarSide.Undefined);

        Task<IList<DiscoveredHi>> GetDiscoveredDevices();

        Task<EnumBlePairingStatus> Pair(int selctedDiscoveredDeviceId);

        Task<EnumBlePairingStatus> Repair();

        Task Unpair();
    }
}
