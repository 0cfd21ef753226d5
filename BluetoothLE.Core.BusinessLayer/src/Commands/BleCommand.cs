/*
 * Base for BLE commands: derived classes set a classifier, a command id, trigger and ack flags, a
 * sound indicator and six small values, and GetCommandString packs them into five bytes. The ear
 * side, UUIDs and operation stay on the object and are not packed.
 */
using System.Collections.Generic;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public abstract class BleCommand : ICommand
    {
        public EnumAck Ack;
        public string CharacteristicUuid;

        protected EnumTrigger Trigger;

        public EnumBleOperation Operation;

        public string ServiceUuid;

        /// <summary>
        /// GetCommandString ORs these into nibbles and short bit fields, so each keeps its own slot
        /// only if it fits: Value1–Value4 and Value6 under 16, Value5 under 8.
        /// </summary>
        public byte Value1;
        public byte Value2;
        public byte Value3;
        public byte Value4;
        public byte Value5;
        public byte Value6;

        private EnumEarSide _hiSide = EnumEarSide.None;
        private SoundIndicator _soundIndicator;

        protected BleCommand()
        {
        }

        /// <summary>
        /// The byte constructors share these defaults: Value2–Value6 zero, Trigger Control, Ack
        /// None, and VolumeChange unless a sound indicator is passed.
        /// </summary>
        protected BleCommand(byte value)
        {
            Value1 = value;
            Value2 = Value3 = Value4 = Value5 = Value6 = 0x00;
            HiSide = EnumEarSide.None;
            Trigger = EnumTrigger.Control;
            Ack = EnumAck.None;
            SoundIndicator = SoundIndicator.VolumeChange;
        }

        /// <summary>
        /// Only the ear side is set; the other fields keep their type defaults.
        /// </summary>
        protected BleCommand(EnumEarSide hiSide)
        {
            HiSide = hiSide;
        }

        protected BleCommand(byte value, SoundIndicator soundIndicator)
        {
            Value1 = value;
            Value2 = Value3 = Value4 = Value5 = Value6 = 0x00;
            HiSide = EnumEarSide.None;
            Trigger = EnumTrigger.Control;
            Ack = EnumAck.None;
            SoundIndicator = soundIndicator;
        }

        protected BleCommand(byte value, EnumEarSide hiSide)
        {
            Value1 = value;
            Value2 = Value3 = Value4 = Value5 = Value6 = 0x00;
            HiSide = hiSide;
            Trigger = EnumTrigger.Control;
            Ack = EnumAck.None;
            SoundIndicator = SoundIndicator.VolumeChange;
        }

        protected BleCommand(IDictionary<EnumFourBandEqualizer, int> value, EnumEarSide hiSide)
        {
            HiSide = hiSide;

            Trigger = EnumTrigger.Control;
            Ack = EnumAck.None;
            SoundIndicator = SoundIndicator.VolumeChange;
        }

        protected BleCommand(byte commandID, byte value)
        {
            CommandId = commandID;
            Value1 = value;
            Value2 = Value3 = Value4 = Value5 = Value6 = 0x00;
            HiSide = EnumEarSide.None;
            Trigger = EnumTrigger.Control;
            Ack = EnumAck.None;
            SoundIndicator = SoundIndicator.VolumeChange;
        }

        public byte CommandId { get; set; }

        public EnumCommandClassifier Classifier { get; set; }

        public EnumEarSide HiSide
        {
            get { return _hiSide; }
            set { _hiSide = value; }
        }

        public SoundIndicator SoundIndicator
        {
            get { return _soundIndicator; }
            set { _soundIndicator = value; }
        }

        /// <summary>
        /// Byte 1 ORs Trigger, Ack and CommandId, so their bits must not overlap. The byte casts
        /// keep the low eight bits. For example, SoundIndicator 1 sets bit 7 (0x80), and Value2 3
        /// with Value1 5 gives a last byte of 0x35.
        /// </summary>
        public virtual byte[] GetCommandString()
        {
            return new[]
            {
                (byte) Classifier,
                (byte) ((int) Trigger | (int) Ack | CommandId),
                (byte) ((int) SoundIndicator << 7 | Value6 << 3 | Value5),
                (byte) (Value4 << 4 | Value3),
                (byte) (Value2 << 4 | Value1)
            };
        }
    }
}
