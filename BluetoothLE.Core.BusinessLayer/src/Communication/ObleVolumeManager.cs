/*
 * Tracks the volume state of the left and right hearing devices as two-byte arrays and turns them
 * into one slider value; it also turns a slider value back into a volume command. The arrays are
 * filled by ReadObleVolume from the PairedHis devices, or by notifications registered through
 * RegisterObleVolume. Both paths end in GetObleSliderValue, which combines the sides according to
 * the configured paired side. SendObleVolumeCommand goes the other way and hands a byte plus a
 * mute state to the device-access layer.
 */
using System.Threading.Tasks;
using BluetoothLE.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.DeviceAccess;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Plugin.BLE.Abstractions.Contracts;
using Foundation.Core.BusinessLayer.Configuration;
using EnumObleMuteState = Foundation.Core.BusinessLayer.Commands.EnumObleMuteState;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    public class ObleVolumeManager : IObleVolumeManager
    {
        private const string LogTag = "ObleVolumeManager";
        /// <summary>
        /// Every stored or combined payload must be exactly this long. Byte 0 holds the level and
        /// byte 1 the flag that decides the slider mapping.
        /// </summary>
        private const int ObleVolumeDataLength = 2;
        private readonly IBleAdapter _bleAdapter;
        private readonly IBleNotificationManager _bleNotificationManager;
        private readonly IFoundationConfigurationManager _configurationManager;
        private readonly IBleDeviceAccess _bleDeviceAccess;
        private readonly ILogger _logger;
        private readonly IAppCenterTracker _appCenterTracker;
        /// <summary>
        /// Last payload seen for each side. It is null until read, and is set back to null when a
        /// read fails.
        /// </summary>
        private byte[] _leftOble;
        private byte[] _rightOble;
        private readonly PairedHis _pairedHis;

        public ObleVolumeManager(IBleAdapter bleAdapter, IFoundationConfigurationManager configurationManager, ILogger logger, PairedHis pairedHis,
            IBleNotificationManager bleNotificationManager, IBleDeviceAccess bleDeviceAccess, IAppCenterTracker appCenterTracker)
        {
            _bleAdapter = bleAdapter;
            _configurationManager = configurationManager;
            _logger = logger;
            _pairedHis = pairedHis;
            _bleNotificationManager = bleNotificationManager;
            _bleDeviceAccess = bleDeviceAccess;
            _appCenterTracker = appCenterTracker;
        }

        public int ObleStepCount
        {
            get { return 19; }
        }

        public async Task<int> ReadObleVolume()
        {
            try
            {
                if (_pairedHis.LeftHi != null)
                {
                    // A failed read returns null and overwrites the previous value, so
                    // GetObleSliderValue then yields -1 whenever that side is needed.
                    _leftOble = await ReadObleVolume(_pairedHis.LeftHi);
                }

                if (_pairedHis.RightHi != null)
                {
                    _rightOble = await ReadObleVolume(_pairedHis.RightHi);
                }
                return GetObleSliderValue();
            }
            catch (System.ArgumentNullException argNullEx)
            {
                _logger.File(LogTag, "ArgumentNullException occured in ReadObleVolume()\n" + argNullEx.Message + "\n" + argNullEx.StackTrace);
                _appCenterTracker.TrackEvents(argNullEx);
                throw new BluetoothLeException("ArgumentNullException occured in ReadObleVolume", argNullEx);
            }
            catch (System.ArgumentException argEx)
            {
                _logger.File(LogTag, "ArgumentException occured in ReadObleVolume()\n" + argEx.Message + "\n" + argEx.StackTrace);
                _appCenterTracker.TrackEvents(argEx);
                throw new BluetoothLeException("ArgumentException occured in ReadObleVolume", argEx);
            }
        }

        public int GetLatestObleVolume()
        {
            return GetObleSliderValue();
        }

        /// <summary>
        /// Relies on the characteristic already cached in PairedHis for this device. Returns true
        /// for any non-null device without checking StartNotify's result.
        /// </summary>
        public async Task<bool> RegisterObleVolume(IDevice hi)
        {
            if (hi != null)
            {
                var obleVolumeCharacteristic = _pairedHis.GetCharacteristic(hi, "8B820C6D-0F0C-40BB-B422-3770FA72A864");
                await _bleAdapter.StartNotify(obleVolumeCharacteristic, ObleVolumeNotificationReceived);
                return true;
            }
            return false;
        }

        public async Task UnRegisterObleVolume(IDevice hi)
        {
            if (hi != null)
            {
                var obleVolumeCharacteristic = _pairedHis.GetCharacteristic(hi, "8B820C6D-0F0C-40BB-B422-3770FA72A864");
                _bleAdapter.StopNotify(obleVolumeCharacteristic);
            }
        }

        /// <summary>
        /// Inverse of GetObleSliderValue: slider 0 sends byte 0 with Muted, and slider n sends byte
        /// n - 1 with Unmuted. Example: slider 12 sends 11 with Unmuted, and a payload of [11, 1]
        /// reads back as 12. Values beyond the byte range wrap on the cast, so 300 sends 43.
        /// </summary>
        public void SendObleVolumeCommand(int obleSliderValue)
        {
            byte obleValue = obleSliderValue == 0 ? (byte) 0 : (byte) (obleSliderValue - 1);
            EnumObleMuteState obleMuteState = obleSliderValue == 0 ? EnumObleMuteState.Muted : EnumObleMuteState.Unmuted;
            _bleDeviceAccess.SendObleVolumeCommand(obleValue, obleMuteState);
        }

        /// <summary>
        /// Payloads of any other length, and those from an address matching neither side, are not
        /// stored. The UI is still notified with the current slider value.
        /// </summary>
        private void ObleVolumeNotificationReceived(string characteristicUuid, string hiId, byte[] data)
        {
            var sourceHi = GetEarSide(hiId);

            if (data != null && data.Length == ObleVolumeDataLength)
            {
                if (sourceHi == EnumEarSide.Left)
                {
                    _leftOble = data;
                }
                else if (EnumEarSide.Right == sourceHi)
                {
                    _rightOble = data;
                }
            }

            _bleNotificationManager.NotifyUi(characteristicUuid, GetObleSliderValue());
        }

        /// <summary>
        /// Returns the raw bytes without any length check. It returns null when hi is null or a
        /// BluetoothLeException occurs; that exception is only logged to file.
        /// </summary>
        private async Task<byte[]> ReadObleVolume(IDevice hi)
        {
            try
            {
                if (hi != null)
                {
                    var service = await _bleAdapter.GetService(hi, Services.TaltalinHi);
                    var characteristic = await _bleAdapter.GetCharacteristic(service, "8B820C6D-0F0C-40BB-B422-3770FA72A864");
                    return await _bleAdapter.Read(characteristic);
                }
            }
            catch (BluetoothLeException bluetoothLeException)
            {
                _logger.File(LogTag, bluetoothLeException.Message + bluetoothLeException.StackTrace);
            }
            return null;
        }

        private EnumEarSide GetEarSide(string hiId)
        {
            if (hiId.Equals(_configurationManager.RfAddressLeft))
            {
                return EnumEarSide.Left;
            }
            if (hiId.Equals(_configurationManager.RfAddressRight))
            {
                return EnumEarSide.Right;
            }
            return EnumEarSide.None;
        }

        /// <summary>
        /// For Both, valid arrays are needed on both sides; the level is the integer average and
        /// the flags are ORed. Example: left [10, 1] and right [13, 0] give (10 + 13) / 2 = 11 and
        /// a flag of 1 | 0 = 1, so the result is 12. A single configured side uses its own bytes,
        /// and any other PairedHiSide leaves -1.
        /// </summary>
        private int GetObleSliderValue()
        {
            int obleValue = -1;
            int obleMuted = -1;

            if (EnumEarSide.Both == _configurationManager.PairedHiSide)
            {
                if (_leftOble != null && _rightOble != null && _leftOble.Length == ObleVolumeDataLength && _rightOble.Length == ObleVolumeDataLength)
                {
                    obleValue = (_leftOble[0] + _rightOble[0]) / 2;
                    obleMuted = _leftOble[1] | _rightOble[1];
                }
            }
            else if (_configurationManager.PairedHiSide == EnumEarSide.Left)
            {
                if (_leftOble != null && _leftOble.Length == ObleVolumeDataLength)
                {
                    obleValue = _leftOble[0];
                    obleMuted = _leftOble[1];
                }
            }
            else if (EnumEarSide.Right == _configurationManager.PairedHiSide)
            {
                if (_rightOble != null && _rightOble.Length == ObleVolumeDataLength)
                {
                    obleValue = _rightOble[0];
                    obleMuted = _rightOble[1];
                }
            }

            // Flag 1 raises the level by one, so level 0 becomes slider 1 and stays distinct from
            // slider 0. Flag 0 forces 0. Any other flag, including the -1 left by missing data,
            // returns the level unchanged, so missing data yields -1.
            if (1 == obleMuted)
            {
                obleValue++;
            }
            else if (obleMuted == 0)
            {
                obleValue = 0;
            }
            return obleValue;
        }
    }
}
