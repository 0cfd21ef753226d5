/*
 * Packs a cross-volume setting and an enable flag into a five-byte frame with CommandId 3, written
 * to the TaltalinHi AdvancedControlCommand characteristic.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    internal class CrossVolumeCommand : BleCommand
    {
        public CrossVolumeCommand(byte crossVolume, byte enable) : base(crossVolume, enable)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.CrossVolume;
            Value1 = enable;
            Value2 = crossVolume;
            Value3 = Value4 = Value5 = Value6 = 0;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }



        /// <summary>
        /// Byte 4 holds crossVolume shifted left by one, with enable in bit 0, so crossVolume 5
        /// with enable 1 gives 0x0B; Value3 to Value6 are zeroed, so bytes 2 and 3 carry only the
        /// SoundIndicator bit.
        /// </summary>
        public override byte[] GetCommandString()
        {
            return new[]
            {(byte) Classifier, (byte) ((int) Trigger | (int) Ack | CommandId), (byte) ((int) SoundIndicator << 7 | Value6 << 3 | Value5), (byte) (Value4 << 4 | Value3), (byte) (Value2 << 1 | Value1)};
        }
    }
}
