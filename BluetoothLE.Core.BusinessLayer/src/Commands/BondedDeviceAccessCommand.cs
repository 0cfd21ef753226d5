/*
 * Builds a two-byte write of a bond request and a device handle, aimed at a service and
 * characteristic given as literal UUIDs rather than the TaltalinHi constants the other commands
 * use.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class BondedDeviceAccessCommand : BleCommand
    {
        private readonly byte _bondRequest;
        private readonly byte _deviceHandle;

        public BondedDeviceAccessCommand(byte bondRequest, byte deviceHandle, EnumEarSide hiSide) : base(hiSide)
        {
            _bondRequest = bondRequest;
            _deviceHandle = deviceHandle;
            ServiceUuid = "0A23AE62-C4C2-43D1-87B1-E8C83839A063";
            CharacteristicUuid = "6EFAB52E-3002-4764-9430-016CEF4DFC87";
            Operation = EnumBleOperation.Write;
        }

        /// <summary>
        /// Only these two bytes are sent, bond request first, then device handle; the base
        /// constructor receives just the ear side.
        /// </summary>
        public override byte[] GetCommandString()
        {
            return new[] {_bondRequest, _deviceHandle};
        }
    }
}
