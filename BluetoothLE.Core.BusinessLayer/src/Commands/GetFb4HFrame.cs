/*
 * Builds the RfOperationMode request with CommandId 9, shaped like the config-frame request: the
 * value and the ear side pass to the base, and the frame goes to the TaltalinHi
 * AdvancedControlCommand characteristic.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class GetFb4HFrame : BleCommand
    {
        public GetFb4HFrame(byte value,EnumEarSide hiSide) : base(value, hiSide)
        {
            CommandId = 9;
            Classifier = EnumCommandClassifier.RfOperationMode;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
