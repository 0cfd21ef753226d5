/*
 * Keeps the latest battery level of the left and right hearing devices in one dictionary, which is
 * filled both by on-demand reads and by notifications. ReadBatteryStatus reads each paired device
 * held in PairedHis and stores the parsed value. RegisterBatteryStatus subscribes
 * BatteryStatusNotificationReceived, which updates the same dictionary and forwards it to the
 * notification manager. GetLatestBatteryStatus and the public read both hand back that one
 * dictionary instance, so a caller holding it sees later updates. A side that has never been read
 * successfully holds InvalidBatteryLevel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BluetoothLE.Core.BusinessLayer.AnswerParser;
using BluetoothLE.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    public class BatteryStatusManager : IBatteryStatusManager
    {
        private const string LogTag = "BatteryStatusManager";
        /// <summary>
        /// Has Left and Right keys from construction on. A notification from an address matching
        /// neither configured side adds an EnumEarSide.None entry as well.
        /// </summary>
        private readonly Dictionary<EnumEarSide, int> _batteryStatusDictionary;
        private readonly IBleAdapter _bleAdapter;
        private readonly IBleAnswerParser _bleAnswerParser;
        private readonly IBleNotificationManager _bleNotificationManager;
        private readonly IFoundationConfigurationManager _configurationManager;
        private readonly ILogger _logger;
        private readonly IAppCenterTracker _appCenterTracker;
        private readonly PairedHis _pairedHis;

        public BatteryStatusManager(IFoundationConfigurationManager configurationManager, PairedHis pairedHis, IBleAdapter bleAdapter,
            IBleAnswerParser bleAnswerParser, ILogger logger,IAppCenterTracker appCenterTracker, IBleNotificationManager bleNotificationManager)
        {
            _configurationManager = configurationManager;
            _pairedHis = pairedHis;
            _bleAdapter = bleAdapter;
            _bleAnswerParser = bleAnswerParser;
            _logger = logger;
            _bleNotificationManager = bleNotificationManager;
            _appCenterTracker = appCenterTracker;
            // Set before the dictionary is built because both initial entries use it, so each side
            // starts at -1.
            InvalidBatteryLevel = -1;
            LowBatteryThreshold = 20;
            _batteryStatusDictionary = new Dictionary<EnumEarSide, int>
            {
                {EnumEarSide.Left, InvalidBatteryLevel},
                {EnumEarSide.Right, InvalidBatteryLevel}
            };
        }

        public int InvalidBatteryLevel { get; }

        public int LowBatteryThreshold { get; }

        public async Task<Dictionary<EnumEarSide, int>> ReadBatteryStatus()
        {
            IDevice leftHi = _pairedHis.LeftHi;
            IDevice rightHi = _pairedHis.RightHi;
            try
            {
                // A side with no device is skipped and keeps whatever value it already held, so an
                // unpaired side stays at -1 unless it was filled earlier.
                if (leftHi != null)
                {
                    // Left is awaited before right starts. A failed read of a side arrives here as
                    // -1, not as an exception, because the private overload catches
                    // BluetoothLeException.
                    _batteryStatusDictionary[EnumEarSide.Left] = await ReadBatteryStatus(leftHi);
                }
                if (rightHi != null)
                {
                    _batteryStatusDictionary[EnumEarSide.Right] = await ReadBatteryStatus(rightHi);
                }
                return _batteryStatusDictionary;
            }
            catch (ArgumentNullException argNullEx)
            {
                _logger.Log(LogTag, "ArgumentNullException occured in ReadBatteryStatus()\n" + argNullEx.Message + "\n" + argNullEx.StackTrace);
                _logger.File(LogTag, "ArgumentNullException occured in ReadBatteryStatus()\n" + argNullEx.Message + "\n" + argNullEx.StackTrace);
                _appCenterTracker.TrackEvents(argNullEx);
                throw new BluetoothLeException("ArgumentNullException occured in ReadBatteryStatus", argNullEx);
            }
            catch (ArgumentException argEx)
            {
                _logger.Log(LogTag, "ArgumentException occured in ReadBatteryStatus()\n" + argEx.Message + "\n" + argEx.StackTrace);
                _logger.File(LogTag, "ArgumentException occured in ReadBatteryStatus()\n" + argEx.Message + "\n" + argEx.StackTrace);
                _appCenterTracker.TrackEvents(argEx);
                throw new BluetoothLeException("ArgumentException occured in ReadBatteryStatus", argEx);
            }
        }

        /// <summary>
        /// Uses the characteristic cached in PairedHis rather than a fresh lookup, so
        /// SetCharacteristic must already have stored it for this device. Returns true for any
        /// non-null device without looking at what StartNotify reports.
        /// </summary>
        public async Task<bool> RegisterBatteryStatus(IDevice hi)
        {
            if (hi != null)
            {
                var batteryStatusCharacteristic = _pairedHis.GetCharacteristic(hi, "00002A19-0000-1000-8000-00805F9B34FB");
                await _bleAdapter.StartNotify(batteryStatusCharacteristic, BatteryStatusNotificationReceived);
                return true;
            }

            return false;
        }

        public async Task UnRegisterBatteryStatus(IDevice hi)
        {
            if (hi != null)
            {
                var batteryStatusCharacteristic = _pairedHis.GetCharacteristic(hi, "00002A19-0000-1000-8000-00805F9B34FB");
                _bleAdapter.StopNotify(batteryStatusCharacteristic);
            }
        }

        public Dictionary<EnumEarSide, int> GetLatestBatteryStatus()
        {
            return _batteryStatusDictionary;
        }

        /// <summary>
        /// Resolves the service and then the characteristic on every call, and parses the raw bytes
        /// by characteristic UUID. Yields InvalidBatteryLevel when hi or the characteristic is
        /// null, or when a BluetoothLeException is thrown; that exception is only written to file.
        /// </summary>
        private async Task<int> ReadBatteryStatus(IDevice hi)
        {
            try
            {
                if (hi != null)
                {
                    var service = await _bleAdapter.GetService(hi, "0000180F-0000-1000-8000-00805F9B34FB");
                    var characteristic = await _bleAdapter.GetCharacteristic(service, "00002A19-0000-1000-8000-00805F9B34FB");
                    if (characteristic != null)
                    {
                        var data = await _bleAdapter.Read(characteristic);
                        return _bleAnswerParser.Parse("00002A19-0000-1000-8000-00805F9B34FB", data);
                    }
                }
            }
            catch (BluetoothLeException bluetoothLeException)
            {
                _logger.File(LogTag, bluetoothLeException.Message + bluetoothLeException.StackTrace);
            }
            return InvalidBatteryLevel;
        }

        /// <summary>
        /// Handler passed to StartNotify; it receives the characteristic UUID, the device address
        /// and the raw payload. The parsed level is stored under the side matched by address, and
        /// the whole dictionary is pushed to the UI. A parser failure is logged and tracked but
        /// leaves both the stored value and the UI unchanged.
        /// </summary>
        private void BatteryStatusNotificationReceived(string charactersticUuid, string hiId, byte[] data)
        {
            try
            {
                var earSide = GetEarSide(hiId);
                int batteryLevel = _bleAnswerParser.Parse(charactersticUuid, data);
                if (_batteryStatusDictionary.ContainsKey(earSide))
                {
                    _batteryStatusDictionary[earSide] = batteryLevel;
                }
                else
                {
                    _batteryStatusDictionary.Add(earSide, batteryLevel);
                }
                _bleNotificationManager.NotifyUi(charactersticUuid, _batteryStatusDictionary);
            }
            catch (Foundation.Core.BusinessLayer.AnswerParser.AnswerParserException answerEx)
            {
                _logger.Log(LogTag, "AnswerParserException occured in BatteryStatusNotificationReceived()\n" + answerEx.Message + "\n" + answerEx.StackTrace);
                _logger.File(LogTag, "AnswerParserException occured in BatteryStatusNotificationReceived()\n" + answerEx.Message + "\n" + answerEx.StackTrace);
                _appCenterTracker.TrackEvents(answerEx);
            }
        }

        /// <summary>
        /// Compares the address with the configured left address first, then with the right one,
        /// using exact, case-sensitive string equality. Anything else maps to None.
        /// </summary>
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
    }
}
