/*
 * Builds a write under the PhoneClipRemoteMic classifier with CommandId 2, the same classifier the
 * TV box streaming (1) and phone clip (3) commands use.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class NeleCommand : BleCommand
    {
        public NeleCommand(byte value) : base(value)
        {
            CommandId = 2;
            Classifier = EnumCommandClassifier.PhoneClipRemoteMic;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
