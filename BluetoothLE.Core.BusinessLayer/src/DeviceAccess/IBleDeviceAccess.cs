/*
 * Declares the control commands sent to the paired hearing instruments. Each Send method takes a
 * byte value or command id and has no result; overloads that add an EnumEarSide address one side,
 * and the others carry no side. Only Pair, which yields a status, and GetBleState, which yields a
 * bool, give anything back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.DeviceAccess
{
    /// <summary>
    /// Control commands to the hearing instruments.
    /// </summary>
    public interface IBleDeviceAccess
    {
        /// <summary>
        /// Pair is the only asynchronous member here, and the EnumBlePairingStatus it yields has to
        /// be checked, since failures come back as values.
        /// </summary>
        Task<EnumBlePairingStatus> Pair();

        void SendAadCommand(byte value);

        void SendAcousticPairingCommand(byte value, EnumEarSide hiSide);

        void SendIZoomCommand(byte value);

        void SendProgramCommand(byte value, SoundIndicator soundIndicator);

        void SendSlnfCommand(byte cmdId);

        void SendReceiverMuteCommand(byte cmdId);

        void SendReceiverMuteCommand(byte cmdId, EnumEarSide hiSide);

        /// <summary>
        /// Per FirmwareVolumeTuning, volume goes out as its maximum of 20 less the chosen level, so
        /// level 5 is sent as 15.
        /// </summary>
        void SendVolumeCommand(byte value);

        void SendVolumeCommand(byte value, EnumEarSide hiSide);

        void SendTinnitusVolumeCommand(byte value);

        void SendTinnitusVolumeCommand(byte value, EnumEarSide hiSide);

        void SendSoundControlCommand(byte value);

        void SendCrossVolumeControlCommand(byte value);

        void SendRfOpModeCommand(byte value);

        void SendRfOffCommand();

        void SendRfOpModeCommand(byte value, EnumAppMode forceCommandMode);

        void SendBondedDeviceRequest(byte requestType, byte deviceHandle, EnumEarSide hiSide);

        void SendLowBatteryIntervalCommand(byte value);

        void SendEnableSystemSoundCommand(byte systemSound, byte enable);

        void SendPlaySystemSoundCommand(byte systemSound);

        void SendSystemSoundLoudnessCommand(byte value);

        void SendSystemSoundLoudnessCommand(byte value, EnumEarSide hiSide);

        void SendNeleCommand(byte value);

        void SendTvBoxStreamingCommand(byte value);

        void SendObleVolumeCommand(byte value, EnumObleMuteState muteStat);

        void SendMicMuteCommand(byte value);

        void SendBatteryStatusCommand(byte value, EnumEarSide hiSide);

        void SendPowerOnDelayCommand(byte value);

        /// <summary>
        /// GetBleState is the only query in this interface: it sends nothing and returns a bool.
        /// </summary>
        bool GetBleState();

        void SendRfKeepAliveCommand(byte value);

        /// <summary>
        /// Instead of a single byte, this takes one int per band, keyed by EnumFourBandEqualizer,
        /// for the given ear side.
        /// </summary>
        void SendFourBandEqualizerCommand(IDictionary<EnumFourBandEqualizer, int> fourBand, EnumEarSide earSide);

        void SendPhoneClipRemoteMicCommand(EnumPhoneClipRemoteMicState phoneClipRemoteMicstate);

        void SendStandbyCommand(byte value);

        void SendWakeupCommand(byte value, EnumEarSide hiSide);
    }
}
