/*
 * Turns a generic command request into the matching Bluetooth LE command object by switching on
 * its CommandType and passing the relevant request fields to that type's constructor. A volume
 * tuning object, when one is given at construction, supplies the maximum used to invert volume
 * levels; otherwise a static maximum applies. A request that is not a Command, or whose type has
 * no building case, yields null, so callers must check the result before sending it.
 */
using BluetoothLE.Core.BusinessLayer.Manager;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class CommandFactory
    {
        /// <summary>
        /// Null when the parameterless constructor is used; GetCommand then falls back to the
        /// static FirmwareVolumeTuning.MaxVolumeLevel.
        /// </summary>
        private FirmwareVolumeTuning _firmwareVolumeTuning;

        public CommandFactory()
        {
        }

        public CommandFactory(FirmwareVolumeTuning firmwareVolumeTuning)
        {
            _firmwareVolumeTuning = firmwareVolumeTuning;
        }

        /// <summary>
        /// Returns null for a null argument, for any ICommand that is not a Command, and for every
        /// type in the final group of cases; otherwise it returns a new command object on each
        /// call.
        /// </summary>
        public BleCommand GetCommand(ICommand command)
        {
            Command _command = command as Command;
            BleCommand _bleCommand = null;
            if (_command != null)
                switch (_command.CommandType)
                {
                    case EnumCommand.StandBy:
                        _bleCommand = new GotoStandbyCommand(_command.Value1);
                        break;
                    case EnumCommand.SoundControl:
                        _bleCommand = new SoundControlCommand(_command.Value1);
                        break;
                    case EnumCommand.Program:
                        _bleCommand = new ProgramCommand(_command.Value1, _command.SoundIndicator);
                        break;
                    case EnumCommand.Tinnitus:
                        // The tinnitus level is counted down from 0x0F, so a Value1 of 3 becomes
                        // 12; Bilateral uses the overload without a side.
                        _bleCommand = _command.HiSide != EnumEarSide.Bilateral ? new TinnitusCommand((byte) (0x0f - _command.Value1), _command.HiSide) : new TinnitusCommand((byte) (0x0f - _command.Value1));
                        break;
                    case EnumCommand.IZoom:
                        _bleCommand = new IZoomCommand(_command.Value1);
                        break;
                    case EnumCommand.Slnf:
                        _bleCommand = new SlnfCommand(_command.CommandId, _command.Value1);
                        break;
                    case EnumCommand.ReceiverMute:
                        // Value1 becomes the mute command's CommandId; a specific side goes to the
                        // side-aware constructor, and Bilateral goes to the other one.
                        _bleCommand = _command.HiSide != EnumEarSide.Bilateral ? new ReceiverMuteCommand(_command.Value1, _command.HiSide) : new ReceiverMuteCommand(_command.Value1);
                        break;
                    case EnumCommand.MicMute:
                        // Value1 is passed on as the CommandId of the mute command.
                        _bleCommand = new MicMuteCommand(_command.Value1);
                        break;
                    case EnumCommand.PowerOnDelay:
                        _bleCommand = new PowerOnDelayCommand(_command.Value1);
                        break;
                    case EnumCommand.Volume:
                        // Starts from the static maximum and replaces it with the tuning object's
                        // value when one was supplied.
                        int _maxVolumeLevel = FirmwareVolumeTuning.MaxVolumeLevel;
                        if (_firmwareVolumeTuning != null)
                        {
                            _maxVolumeLevel = _firmwareVolumeTuning.GetMaxVolumeLevel();
                        }
                        // Volume is inverted against the maximum: with a maximum of 10 and a
                        // Value1 of 3 the command carries 7; a Value1 above the maximum gives a
                        // negative int that the byte cast wraps, so 11 against 10 gives 255.
                        _bleCommand = _command.HiSide != EnumEarSide.Bilateral ? new VolumeCommand((byte) (_maxVolumeLevel - _command.Value1), _command.HiSide) : new VolumeCommand((byte) (_maxVolumeLevel - _command.Value1));
                        break;
                    case EnumCommand.EnableSystemSound:
                        _bleCommand = new EnableSystemSoundCommand(_command.Value1, _command.Value2);
                        break;
                    case EnumCommand.SystemSoundLoudness:
                        _bleCommand = _command.HiSide != EnumEarSide.Bilateral ? new SystemSoundLoudnessCommand(_command.Value1, _command.HiSide) : new SystemSoundLoudnessCommand(_command.Value1);
                        break;
                    case EnumCommand.PlaySystemSound:
                        _bleCommand = new PlaySystemSoundCommand(_command.Value1);
                        break;
                    case EnumCommand.AcousticPairing:
                        _bleCommand = new AcousticPairingCommand(_command.Value1);
                        break;
                    case EnumCommand.Aad:
                        _bleCommand = new AadCommand(_command.Value1);
                        break;
                    case EnumCommand.RfOpMode:
                        _bleCommand = new RfOpModeCommand(_command.Value1);
                        break;
                    case EnumCommand.RfOff:
                        _bleCommand = new RfOffCommand();
                        break;
                    case EnumCommand.LowBatteryInterval:
                        _bleCommand = new LowBatteryIntervalCommand(_command.Value1);
                        break;
                    case EnumCommand.ReadBondedDevices:
                        // Uses the bond request and device handle fields instead of Value1,
                        // together with the ear side.
                        _bleCommand = new BondedDeviceAccessCommand(_command.BondRequest, _command.DeviceHandle, _command.HiSide);
                        break;
                    case EnumCommand.GetConfigFrame:
                        _bleCommand = new GetConfigFrameCommand(_command.Value1, _command.HiSide);
                        break;
                    case EnumCommand.GetFb4HFrame:
                        _bleCommand = new GetFb4HFrame(_command.Value1, _command.HiSide);
                        break;
                    case EnumCommand.Nele:
                        _bleCommand = new NeleCommand(_command.Value1);
                        break;
                    case EnumCommand.TvBoxStreaming:
                        _bleCommand = new TvBoxStreamingCommand(_command.Value1);
                        break;
                    case EnumCommand.TvBoxVolume:
                        // Takes the volume level and mute state fields; Value1 is not used for
                        // this type.
                        _bleCommand = new TvBoxVolumeCommand(_command.VolumeLevel, _command.MuteState);
                        break;
                    case EnumCommand.FourBandEqualizer:
                        _bleCommand = new FourBandEqualizerCommand(_command.FourBandEqualizer, _command.HiSide);
                        break;
                    case EnumCommand.KeepAlive:
                        _bleCommand = new RfKeepAliveCommand(_command.Value1);
                        break;
                    case EnumCommand.CrossVolume:
                        // The arguments are swapped to match the constructor order (crossVolume,
                        // enable), so the built command ends with Value1 as enable and Value2 as
                        // cross volume, the same as in the request.
                        _bleCommand = new CrossVolumeCommand(_command.Value2, _command.Value1);
                        break;
                    case EnumCommand.PhoneCipRemoteMic:
                        _bleCommand = new PhoneClipRemoteMicCommand(_command.Value1);
                        break;
                    // These recognised types build nothing and fall through with default, so
                    // GetCommand returns null for them.
                    case EnumCommand.Tpcm:
                    case EnumCommand.SoundList:
                    case EnumCommand.VolumeTaltalinPro:
                    case EnumCommand.VolumeRECP1P:
                    case EnumCommand.EnableSpeechQualityScreen:
                    case EnumCommand.VolumeCP2P:
                    case EnumCommand.FixedAngleIZoom:
                    case EnumCommand.AutomaticIZoom:
                    case EnumCommand.IZoomCP2P:
                    case EnumCommand.Snr:
                    case EnumCommand.ConversationMemoryEnable:
                    default:
                        break;
                }
            return _bleCommand;
        }
    }
}
