/*
 * Converts a map of four equalizer band gains into five-bit fields and packs them into a five-byte
 * frame. The constructor reads each band through GetFourBandValue into Value1 (Low) up to Value4
 * (Hi), and GetCommandString spreads those fields across bytes 2 to 4.
 */
using System.Collections.Generic;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class FourBandEqualizerCommand : BleCommand
    {
        public FourBandEqualizerCommand(IDictionary<EnumFourBandEqualizer, int> value, EnumEarSide hiSide) : base(value, hiSide)
        {
            Value1 = GetFourBandValue(value, EnumFourBandEqualizer.Low);
            Value2 = GetFourBandValue(value, EnumFourBandEqualizer.MidLow);
            Value3 = GetFourBandValue(value, EnumFourBandEqualizer.MidHi);
            Value4 = GetFourBandValue(value, EnumFourBandEqualizer.Hi);
            Value5 = Value6 = 0x00;
            CommandId = 1;
            Classifier = EnumCommandClassifier.FourBandEqualizer;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }

        private byte GetFourBandValue(IDictionary<EnumFourBandEqualizer, int> values, EnumFourBandEqualizer band)
        {
            // The Hi band is the fallback when the requested band is missing from the dictionary;
            // an empty dictionary yields 0. A negative fallback keeps its low five bits, as below.
            values.TryGetValue(EnumFourBandEqualizer.Hi, out var value);
            var returnvalue = (byte) (value < 0 ? value & 0x1F : value);
            foreach (var eq in values)
            {
                if (eq.Key == band)
                {
                    returnvalue = (byte) eq.Value;
                    // For a negative gain, clearing bits 5, 6 and 7 leaves the low five bits, so
                    // -3 (0xFD) becomes 0x1D.
                    if (eq.Value < 0)
                    {
                        returnvalue = (byte) (returnvalue & 0xDF);
                        returnvalue = (byte) (returnvalue & 0xBF);
                        returnvalue = (byte) (returnvalue & 0x7F);
                    }
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Each band takes five bits: Low fills bits 0-4 of byte 4; MidLow is split over bits 5-7
        /// of byte 4 and bits 0-1 of byte 3; MidHi sits in bits 2-6 of byte 3; and the low bit of
        /// Hi is bit 7 of byte 3, with the rest in byte 2. Low 1, MidLow 2, MidHi 3 and Hi 4, with
        /// a zero SoundIndicator, give bytes 2, 0x0C and 0x41.
        /// </summary>
        public override byte[] GetCommandString()
        {
            return new[]
            {(byte) Classifier, (byte) ((int) Trigger | (int) Ack | CommandId), (byte) ((int) SoundIndicator << 7 | Value4 >> 1), (byte) (Value4 << 7 | Value3 << 2 | Value2 >> 3), (byte) (Value2 << 5 | Value1)};
        }
    }
}
