/*
 * Builds the RfOperationMode request with CommandId 8 for one ear side; the value and the side
 * both go to the base constructor, and the classifier is shared with the other RF commands, which
 * are told apart by CommandId.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class GetConfigFrameCommand : BleCommand
    {
        public GetConfigFrameCommand(byte value, EnumEarSide hiSide) : base(value, hiSide)
        {
            CommandId = 8;
            Classifier = EnumCommandClassifier.RfOperationMode;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
