/*
 * Builds the Slnf write whose CommandId comes from the caller rather than being fixed; that id and
 * the value both also go to the base constructor.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class SlnfCommand : BleCommand
    {
        public SlnfCommand(byte cmdId, byte value) : base(cmdId, value)
        {
            CommandId = cmdId;
            Classifier = EnumCommandClassifier.Slnf;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
