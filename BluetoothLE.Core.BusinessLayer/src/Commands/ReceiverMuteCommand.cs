/*
 * Builds a PresetMute write whose CommandId is the byte passed in; the two constructors differ
 * only in what reaches the base, either a zero second value or an ear side.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class ReceiverMuteCommand : BleCommand
    {
        public ReceiverMuteCommand(byte cmdId) : base(cmdId, (byte) 0)
        {
            Classifier = EnumCommandClassifier.PresetMute;
            CommandId = cmdId;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }

        /// <summary>
        /// The factory uses this overload for any side other than Bilateral, and the one above for
        /// Bilateral.
        /// </summary>
        public ReceiverMuteCommand(byte cmdId, EnumEarSide hiSide) : base(cmdId, hiSide)
        {
            Classifier = EnumCommandClassifier.PresetMute;
            CommandId = cmdId;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
