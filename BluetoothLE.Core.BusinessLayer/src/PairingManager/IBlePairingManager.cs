using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.PairingManager
{
    /// <summary>
    /// RF-pairs the hearing instruments and forgets them again.
    /// </summary>
    public interface IBlePairingManager
    {
        /// <summary>
        /// Pairs the stored instruments found among the system's paired devices.
        /// </summary>
        Task<EnumBlePairingStatus> Pair();

        /// <summary>
        /// Pairs the given instruments; null entries are skipped.
        /// </summary>
        Task<EnumBlePairingStatus> Pair(IList<IDevice> devices);

        Task Unpair();
    }
}
