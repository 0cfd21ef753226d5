using System.Threading.Tasks;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using Foundation.Core.BusinessLayer.CommandProcessor;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using System.Collections.Generic;

using BluetoothLE.Core.BusinessLayer.PairingManager;

namespace BluetoothLE.Core.BusinessLayer.DeviceAccess
{
    /// <summary>
    /// Sends commands to the hearing devices over BLE.
    /// </summary>
    public class BleDeviceAccess : IBleDeviceAccess
    {
        private readonly IBlePairingManager _pairingManager;
        private readonly IBleAdapter _bleAdapter;
        private readonly ICommandPersistence _commandPersistence;
        private readonly ICommandProcessor _commandProcessor;

        /// <summary>
        /// Creates the device access.
        /// </summary>
        /// <param name="commandProcessor">Processor that sends the commands</param>
        /// <param name="commandPersistence">Store for the command values</param>
        /// <param name="bleAdapter">BLE adapter</param>
        public BleDeviceAccess(ICommandProcessor commandProcessor,  ICommandPersistence commandPersistence, IBleAdapter bleAdapter, IBlePairingManager pairingManager)
        {
            // Every send method here builds one Command and hands it to this processor. Some
            // methods also record the value in the persistence store so the chosen setting can be
            // reloaded later.
            _commandProcessor = commandProcessor;
            _commandPersistence = commandPersistence;
            _bleAdapter = bleAdapter;
            _pairingManager = pairingManager;
        }

        /// <summary>
        /// Pair device
        /// </summary>
        /// <returns>Pairing result</returns>
        public Task<EnumBlePairingStatus> Pair()
        {
            return _pairingManager.Pair();
        }

        /// <summary>
        /// Send AAD command.
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendAadCommand(byte value)
        {
            var aadCommand = new Command(EnumCommand.CmdAad, value);
            _commandProcessor.Process(aadCommand);
        }

        /// <summary>
        /// Send Acoustic Pairing command.
        /// </summary>
        /// <param name="value">Value of the command</param>
        /// <param name="hiSide">Ear Side Left or Right</param>
        public void SendAcousticPairingCommand(byte value, EnumEarSide hiSide)
        {
            // Acoustic pairing is sent to a single ear and forced into EnumAppMode.Acoustic, so
            // the command processor does not pick the mode for this command.
            var command = new Command(EnumCommand.CmdAcousticPairing, value, hiSide, EnumAppMode.Acoustic);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send IZoom command.
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendIZoomCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdIZoom, value);
            _commandProcessor.Process(command); 
        }

        /// <summary>
        /// Send Program command.
        /// </summary>
        /// <param name="value">Value of the command</param>
        /// <param name="soundIndicator">True of false</param>
        public void SendProgramCommand(byte value, SoundIndicator soundIndicator)
        {
            var command = new Command(EnumCommand.CmdProgram, value, soundIndicator);
            _commandProcessor.Process(command);
            // The value is stored only after Process returns, so if Process throws, the stored
            // program stays unchanged and keeps matching the last program that was sent.
            _commandPersistence.SaveProgramValue(value);
        }

        /// <summary>
        /// Send SLNF command
        /// </summary>
        /// <param name="cmdId">Command Id</param>
        public void SendSlnfCommand(byte cmdId)
        {
            var command = new Command(cmdId, EnumCommand.CmdSlnf);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send the RECEIVER MUTE command
        /// </summary>
        /// <param name="cmdId">Command Id</param>
        public void SendReceiverMuteCommand(byte cmdId)
        {
            var command = new Command(EnumCommand.CmdReceiverMute, cmdId);
            _commandProcessor.Process(command);
            // Process runs before Save, so a throw from Process leaves the previously stored mute
            // value in place.
            _commandPersistence.SaveReceiverMuteValue(cmdId);
        }

        /// <summary>
        /// Send the RECEIVER MUTE command
        /// </summary>
        /// <param name="cmdId">Command Id</param>
        public void SendReceiverMuteCommand(byte cmdId, EnumEarSide hiSide)
        {
            var command = new Command(EnumCommand.CmdReceiverMute, cmdId, hiSide);
            _commandProcessor.Process(command);
            // The value is stored per ear, as the per-ear volume is, so a call for the other ear
            // keeps this ear's stored value.
            _commandPersistence.SaveReceiverMuteValue(cmdId, hiSide);
        }

        /// <summary>
        /// Send the Volume command
        /// </summary>
        /// <param name="value">Command Id</param>
        public void SendVolumeCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdVolume, value);
            _commandProcessor.Process(command);
            // This overload stores the volume with no side. The per-ear overload below keeps a
            // separate value for each ear through SaveVolumeValue(value, hiSide).
            _commandPersistence.SaveVolumeValue(value);
        }

        /// <summary>
        /// Send the Volume command
        /// </summary>
        /// <param name="value">Command Id</param>
        public void SendVolumeCommand(byte value, EnumEarSide hiSide)
        {
            var command = new Command(EnumCommand.CmdVolume, value, hiSide);
            _commandProcessor.Process(command);
            // Both the command and the stored value carry the ear side, so each ear's volume is
            // kept apart. The same pattern is used for tinnitus volume.
            _commandPersistence.SaveVolumeValue(value, hiSide);
        }

        /// <summary>
        /// Send the Tinnitus Volume command
        /// </summary>
        /// <param name="value">Command Id</param>
        public void SendTinnitusVolumeCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdTinnitusVolume, value);
            _commandProcessor.Process(command);
            // This stores the tinnitus volume with no side, matching the overload that is sent to
            // both devices.
            _commandPersistence.SaveTinnitusVolumeValue(value);
        }

        /// <summary>
        /// Send the Tinnitus Volume command
        /// </summary>
        /// <param name="value">Command Id</param>
        public void SendTinnitusVolumeCommand(byte value, EnumEarSide hiSide)
        {
            var command = new Command(EnumCommand.CmdTinnitusVolume, value, hiSide);
            _commandProcessor.Process(command);
            // The ear side goes to both the device and the store, so each ear's tinnitus volume is
            // saved separately.
            _commandPersistence.SaveTinnitusVolumeValue(value, hiSide);
        }

        /// <summary>
        /// Send the Sound Control command.
        /// </summary>
        /// <param name="value">Command Id</param>
        public void SendSoundControlCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdSoundControl, value);
            _commandProcessor.Process(command);
            // The sound control value is saved only after it has been processed, so a throw leaves
            // the previous value stored.
            _commandPersistence.SaveSoundControlValue(value);
        }

        /// <summary>
        /// Send the Cross volume control command.
        /// </summary>
        /// <param name="value">Command Id</param>
        public void SendCrossVolumeControlCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdCrossControl, value);
            _commandProcessor.Process(command);
            // Cross control is stored in its own slot, separate from the volume and sound control
            // values.
            _commandPersistence.SaveCrossControlValue(value);
        }

        /// <summary>
        /// Send RF Op Mode command.
        /// </summary>
        /// <param name="value">Mode value 0-1</param>
        public void SendRfOpModeCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdRfOpMode, value);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send RF off command
        /// </summary>
        public void SendRfOffCommand()
        {
            // RF off is the only command here that carries no payload byte.
            var rfOff = new Command(EnumCommand.CmdRfOff);
            _commandProcessor.Process(rfOff);
        }

        /// <summary>
        /// Send RF Op Mode command.
        /// </summary>
        /// <param name="value">Mode value 0-1</param>
        public void SendRfOpModeCommand(byte value, EnumAppMode forceCommandMode)
        {
            // This overload forces the command mode, unlike the one-argument version, which leaves
            // the choice to the command processor.
            var command = new Command(EnumCommand.CmdRfOpMode, value, forceCommandMode);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send a request to the device to perform something with a bonded device
        /// </summary>
        /// <param name="requestType">Request type</param>
        /// <param name="deviceHandle">Handle of the bonded device</param>
        public void SendBondedDeviceRequest(byte requestType, byte deviceHandle, EnumEarSide hiSide)
        {
            // The request type and the device handle are sent as two separate bytes, and both go
            // to the one ear given by hiSide.
            var bondedDeviceRequest = new Command(EnumCommand.CmdBondedDevices, requestType, deviceHandle, hiSide);
            _commandProcessor.Process(bondedDeviceRequest);
        }

        /// <summary>
        /// Send Low Battery Sound Interval command
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendLowBatteryIntervalCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdLowBatteryInterval, value);
            _commandProcessor.Process(command);
            // Of the system sound settings, only the low battery interval is persisted. The
            // enable, play and loudness commands are sent without being saved.
            _commandPersistence.SaveLowBatteryIntervalValue(value);
        }

        /// <summary>
        /// Send Enable System Sound command
        /// </summary>
        /// <param name="systemSound">Id of the system sound</param>
        /// <param name="enable">State of the system sound see <see cref="EnumValues.SoundStates"/></param>
        public void SendEnableSystemSoundCommand(byte systemSound, byte enable)
        {
            // The sound id comes first and its state second, so swapping the two arguments would
            // target the wrong sound.
            var command = new Command(EnumCommand.CmdEnableSound, systemSound, enable);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send Play System Sound command
        /// </summary>
        /// <param name="systemSound">Id of the system sound</param>
        public void SendPlaySystemSoundCommand(byte systemSound)
        {
            var command = new Command(EnumCommand.CmdPlaySound, systemSound);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send System Sound Loudness VOLUME command
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendSystemSoundLoudnessCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdSystemSoundLoudness, value);
            _commandProcessor.Process(command);
        }



        /// <summary>
        /// Send System Sound Loudness VOLUME command
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendSystemSoundLoudnessCommand(byte value, EnumEarSide hiSide)
        {
            var command = new Command(EnumCommand.CmdSystemSoundLoudness, value, hiSide);
            // The per-ear loudness is sent only to the given ear and is never persisted.
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send noise level estimate (NLE) loudness VOLUME command
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendNeleCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdNele, value);
            _commandProcessor.Process(command);
        }
        
        /// <summary>
        /// Send TV_BOX Streaming command
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendTvBoxStreamingCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdTvBoxStream, value);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send Volume Changing Command for Phoneclip,
        /// Mute State  EnumObleMuteState
        /// Volume Beyond maximum range if user press volume+ button
        /// specail handling for - when user press volume button
        /// </summary>
        /// <param name="value"></param>
        /// <param name="muteStat"></param>
        public void SendObleVolumeCommand(byte value, EnumObleMuteState muteStat)
        {
            // The mute state is sent with the volume in the same command, so the device gets the
            // volume and the mute state together in one send.
            var command = new Command(EnumCommand.CmdObleVolume, value, muteStat);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send Mic Mute Command for Phoneclip.
        /// </summary>
        /// <param name="value">EnumPhoneClipMicState Mute State </param>
        public void SendMicMuteCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdMicMute, value);
            _commandProcessor.Process(command);
        }

        /// <summary>
        /// Send BatteryState command for Phoneclip.
        /// </summary>
        /// <param name="value">0 Normal Battery,15 Empty Battery</param>
        /// <param name="hiSide">Ear Side Left or Right</param>
        public void SendBatteryStatusCommand(byte value, EnumEarSide hiSide)
        {
            var command = new Command(value, hiSide, EnumCommand.VibrateOnGetBatteryStatus);
            _commandProcessor.Process(command);
        }
        /// <summary>
        /// Send Power On Delay command.
        /// </summary>
        /// <param name="value">Value of the command</param>
        public void SendPowerOnDelayCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdPowerOnDelay, value);
            _commandProcessor.Process(command);
        }

        public bool GetBleState()
        {
            // This passes the adapter's answer through unchanged. It does not send any command.
            return _bleAdapter.GetBleState();
        }

        public void SendRfKeepAliveCommand(byte value)
        {
            var command = new Command(EnumCommand.CmdKeepAlive, value);
            // The keep-alive value is sent as given and is not persisted.
            _commandProcessor.Process(command);
        }

        public void SendFourBandEqualizerCommand(IDictionary<EnumFourBandEqualizer, int> fourBand, EnumEarSide earSide)
        {
            // The whole band dictionary is handed to the command, and each call targets a single
            // ear. Bands that are not in the dictionary are passed on as they are, and nothing
            // here fills them in.
            var command = new Command(EnumCommand.CmdFourBandEq, fourBand, earSide);
            _commandProcessor.Process(command);
        }

        public void SendPhoneClipRemoteMicCommand(EnumPhoneClipRemoteMicState phoneClipRemoteMicstate)
        {
            // The enum is cast to a byte, so its underlying values must fit in 0-255 and match
            // what the device expects.
            var command = new Command(EnumCommand.CmdPhoneClipRemoteMic, (byte)phoneClipRemoteMicstate);
           _commandProcessor.Process(command);
        }
        /// <summary>
        ///  Wake forced off command (Standby)
        /// </summary>
        public void SendStandbyCommand(byte value)
        {
            // Standby takes no ear side, unlike the wake-up command, which is addressed to one
            // ear.
            var command = new Command(EnumCommand.WakeForcedOff, value);
            _commandProcessor.Process(command);
        }
        /// <summary>
        /// Wake forced on command (Wake up)
        /// </summary>
        /// <param name="value">Value of the command</param>
        /// <param name="hiSide">Ear Side Left or Right</param>
        public void SendWakeupCommand(byte value, EnumEarSide hiSide)
        {
            // Wake-up is addressed to one ear, so to wake both devices you call it once for each
            // side.
            var command = new Command(value, hiSide, EnumCommand.WakeForcedOn);
            _commandProcessor.Process(command);
        }
    };
}
