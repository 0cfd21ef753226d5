/*
 * Builds the DeviceState command with CommandId 2, which the factory maps from a standby request;
 * the byte value passes to the base constructor, and the command is written to
 * AdvancedControlCommand.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class GotoStandbyCommand : BleCommand
    {
        public GotoStandbyCommand(byte value) : base(value)
        {
            CommandId = 2;
            Classifier = EnumCommandClassifier.DeviceState;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
