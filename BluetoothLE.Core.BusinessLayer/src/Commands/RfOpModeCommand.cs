/*
 * Builds the RfOperationMode write with CommandId 2 that sets the RF mode; the mode byte passes to
 * the base constructor, and the frame goes to AdvancedControlCommand.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class RfOpModeCommand : BleCommand
    {
        public RfOpModeCommand(byte value) : base(value)
        {
            CommandId = 2;
            Classifier = EnumCommandClassifier.RfOperationMode;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
