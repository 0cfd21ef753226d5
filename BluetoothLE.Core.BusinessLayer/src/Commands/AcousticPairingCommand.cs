/*
 * Builds the write command for the AcousticPairing classifier with CommandId 1 on the TaltalinHi
 * AdvancedControlCommand characteristic, handing the caller's byte value to the base constructor.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class AcousticPairingCommand : BleCommand
    {
        public AcousticPairingCommand(byte value) : base(value)
        {
            CommandId = 1;
            value = (byte) (value & 0x0f);
            Classifier = EnumCommandClassifier.AcousticPairing;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
