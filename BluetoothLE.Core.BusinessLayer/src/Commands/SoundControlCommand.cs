/*
 * Builds the SoundControl classifier write with CommandId 3, passing the byte value to the base
 * constructor and targeting the TaltalinHi AdvancedControlCommand characteristic.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class SoundControlCommand : BleCommand
    {
        public SoundControlCommand(byte value) : base(value)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.SoundControl;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
