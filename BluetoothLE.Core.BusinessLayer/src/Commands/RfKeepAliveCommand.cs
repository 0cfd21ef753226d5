/*
 * Builds the RfOperationMode write with CommandId 12, used for keep-alive requests; the value goes
 * to the base constructor, and the classifier is shared with the other RF commands.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;


namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class RfKeepAliveCommand : BleCommand
    {
        public RfKeepAliveCommand(byte value) : base(value)
        {
            CommandId = 12;
            Classifier = EnumCommandClassifier.RfOperationMode;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
