/*
 * Builds a PresetMute write whose CommandId is the byte passed in rather than a fixed number; the
 * base constructor gets that same byte plus a zero second value.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class MicMuteCommand : BleCommand
    {
        public MicMuteCommand(byte cmdId) : base(cmdId, (byte) 0)
        {
            Classifier = EnumCommandClassifier.PresetMute;
            CommandId = cmdId;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
