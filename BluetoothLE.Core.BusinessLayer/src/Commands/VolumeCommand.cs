/*
 * Builds the Volume write with CommandId 3; the factory sends the maximum level minus the
 * requested level, so with a maximum of 10 a request of 3 arrives as 7. One constructor passes an
 * ear side to the base, and the other, used for Bilateral, does not.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class VolumeCommand : BleCommand
    {
        public VolumeCommand(byte value) : base(value)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.Volume;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }

        public VolumeCommand(byte value, EnumEarSide hiSide) : base(value, hiSide)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.Volume;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
