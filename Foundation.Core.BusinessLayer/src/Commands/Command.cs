/*
 * Builds a generic command by constructor chaining. Every constructor ends in the kind-only one,
 * which sets the side to Both, and each overload then fills its own payload fields. Fields a
 * constructor leaves alone keep their defaults: byte payloads are 0, while ForcedAppMode and
 * FourBandEqualizer are null.
 */
using System.Collections.Generic;
using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Generic device command: kind, payload, ear side and an optional forced transport mode.
    /// Without a side it is for both ears.
    /// </summary>
    public class Command : ICommand
    {
        public Command(EnumCommand commandType)
        {
            CommandType = commandType;
            // Constructors chained onto this one run their bodies afterwards, so a side they set
            // replaces this Both.
            HiSide = EnumEarSide.Both;
        }

        public Command(EnumCommand commandType, byte value) : this(commandType)
        {
            Value1 = value;
        }

        /// <summary>
        /// Only CommandId is set here; Value1 stays 0.
        /// </summary>
        public Command(byte commandId, EnumCommand commandType) : this(commandType)
        {
            CommandId = commandId;
        }

        public Command(EnumCommand commandType, byte value, EnumEarSide hiSide) : this(commandType, value)
        {
            HiSide = hiSide;
        }

        public Command(EnumCommand commandType, byte value, SoundIndicator soundIndicator) : this(commandType, value)
        {
            SoundIndicator = soundIndicator;
        }

        public Command(EnumCommand commandType, byte value, EnumAppMode forcedAppMode) : this(commandType, value)
        {
            ForcedAppMode = forcedAppMode;
        }

        /// <summary>
        /// The value lands twice: in Value1 through the chain and in VolumeLevel.
        /// </summary>
        public Command(EnumCommand commandType, byte value, EnumObleMuteState muteState) : this(commandType, value)
        {
            VolumeLevel = value;
            MuteState = muteState;
        }

        public Command(EnumCommand commandType, byte value1, byte value2) : this(commandType, value1)
        {
            Value2 = value2;
        }

        public Command(EnumCommand commandType, byte value, EnumEarSide hiSide, EnumAppMode forcedAppMode) : this(commandType, value, hiSide)
        {
            ForcedAppMode = forcedAppMode;
        }

        /// <summary>
        /// Chains to the kind-only constructor, so Value1 stays 0 and the payload is the bond
        /// request and the device handle.
        /// </summary>
        public Command(EnumCommand commandType, byte bondRequest, byte deviceHandle, EnumEarSide hiSide) : this(commandType)
        {
            BondRequest = bondRequest;
            DeviceHandle = deviceHandle;
            HiSide = hiSide;
        }

        public Command(EnumCommand commandType, IDictionary<EnumFourBandEqualizer, int> fourBandEqualizer, EnumEarSide hiSide) : this(commandType)
        {
            FourBandEqualizer = fourBandEqualizer;
            HiSide = hiSide;
        }

        /// <summary>
        /// Sets the same fields as the (commandType, value, hiSide) constructor, only with the
        /// arguments in another order.
        /// </summary>
        public Command(byte value, EnumEarSide hiSide, EnumCommand commandType) : this(commandType, value, hiSide)
        {
        }

        public EnumCommand CommandType { get; set; }

        public EnumEarSide HiSide { get; set; }

        public byte Value1 { get; set; }

        public byte Value2 { get; set; }

        public byte CommandId { get; set; }

        public SoundIndicator SoundIndicator { get; set; }

        public byte BondRequest { get; set; }

        public byte DeviceHandle { get; set; }

        public byte VolumeLevel { get; set; }

        /// <summary>
        /// Every constructor except the mute-state one leaves this at its zero member, Muted.
        /// </summary>
        public EnumObleMuteState MuteState { get; set; }

        public IDictionary<EnumFourBandEqualizer, int> FourBandEqualizer { get; set; }

        /// <summary>
        /// Transport mode the sender forces; null lets the command processor decide.
        /// </summary>
        public EnumAppMode? ForcedAppMode { get; set; }
    }
}
