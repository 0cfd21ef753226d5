/*
 * Builds the PhoneClipRemoteMic write with CommandId 3; because the classifier is shared with the
 * streaming and Nele commands, CommandId alone selects the function, and the value goes to the
 * base.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class PhoneClipRemoteMicCommand : BleCommand
    {
        public PhoneClipRemoteMicCommand(byte value) : base(value)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.PhoneClipRemoteMic;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
