/*
 * Builds the PhoneClipRemoteMic write with CommandId 1, used for TV box streaming; besides handing
 * the value to the base, the constructor stores it in Value1 directly.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class TvBoxStreamingCommand : BleCommand
    {
        public TvBoxStreamingCommand(byte value) : base(value)
        {
            CommandId = 1;
            Value1 = value;
            Classifier = EnumCommandClassifier.PhoneClipRemoteMic;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
