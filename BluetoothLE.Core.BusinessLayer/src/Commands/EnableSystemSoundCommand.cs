/*
 * Builds a five-byte SoundList command with CommandId 6 that turns one system sound on or off,
 * writing it to the TaltalinHi AdvancedControlCommand characteristic.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class EnableSystemSoundCommand : BleCommand
    {
        public EnableSystemSoundCommand(byte systemSound, byte enable) : base(systemSound, enable)
        {
            CommandId = 6;
            Classifier = EnumCommandClassifier.SoundList;
            Value1 = enable;
            Value2 = systemSound;
            Value3 = Value4 = Value5 = Value6 = 0;
            // Trigger, Ack and SoundIndicator are fixed here, so byte 1 and the top bit of byte 2
            // do not depend on the caller.
            Trigger = EnumTrigger.Internal;
            Ack = EnumAck.Ack;
            SoundIndicator = SoundIndicator.Off;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }

        /// <summary>
        /// The last byte is systemSound shifted left by one, with enable in bit 0: sound 3 enabled
        /// gives 0x07; bytes 2 and 3 are zero apart from the SoundIndicator bit.
        /// </summary>
        public override byte[] GetCommandString()
        {
            return new[]
            {(byte) Classifier, (byte) ((int) Trigger | (int) Ack | CommandId), (byte) ((int) SoundIndicator << 7 | Value6 << 3 | Value5), (byte) (Value4 << 4 | Value3), (byte) (Value2 << 1 | Value1)};
        }
    }
}
