/*
 * Builds the SoundList command with CommandId 5 that plays a system sound; it shares the
 * classifier with enable (6) and loudness (7).
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class PlaySystemSoundCommand : BleCommand
    {
        public PlaySystemSoundCommand(byte value) : base(value)
        {
            CommandId = 5;
            Classifier = EnumCommandClassifier.SoundList;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }

        /// <summary>
        /// Unlike the enable command, the last byte is Value1 whole, not shifted left with a flag
        /// in bit 0, so all eight bits carry the value.
        /// </summary>
        public override byte[] GetCommandString()
        {
            return new[]
            {(byte) Classifier, (byte) ((int) Trigger | (int) Ack | CommandId), (byte) ((int) SoundIndicator << 7 | Value6 << 3 | Value5), (byte) (Value4 << 4 | Value3), Value1};
        }
    }
}
