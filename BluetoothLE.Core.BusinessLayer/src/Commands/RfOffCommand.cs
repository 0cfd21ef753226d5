/*
 * Builds the RfOperationMode write with CommandId 11; its constructor takes no value and passes
 * nothing to the base, unlike the other RF commands.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;


namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class RfOffCommand : BleCommand
    {
        public RfOffCommand()
        {
            CommandId = 11;
            Classifier = EnumCommandClassifier.RfOperationMode;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
