/*
 * Finds nearby BLE hearing devices (Hi), reads identifying values from each to build a list the
 * user can pick from, then bonds to the chosen devices through Android and pairs them.
 * GetDiscoveredDevices merges paired and scanned devices into _currentlyAvailableDeviceList,
 * connects to each briefly and reads it with ReadConnectedHi. CreateDiscoverableHiList then folds
 * the results into _discoverableDeviceList, joining partner Hi into one entry. Pair must run after
 * GetDiscoveredDevices, because it indexes that list and matches its GUIDs against the merged
 * device list; it bonds each unbonded device, waiting on a bond-state broadcast or a timeout, sets
 * the RF state flag and hands the devices to IBlePairingManager. GetDevicesToBeConnected, Repair
 * and Unpair work from configured addresses, the stored PairedHis or the shared pairing manager
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using BluetoothLE.Core.BusinessLayer.AnswerParser;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using BluetoothLE.Core.BusinessLayer.Utilities;
using BluetoothLE.Droid.ApplicationLayer.Uitilities;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.FileManager;
using Foundation.Core.BusinessLayer.Logger;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace BluetoothLE.Droid.ApplicationLayer.PairingManager
{
    public class AndroidPairingManager : IAndroidPairingManager
    {
        /// <summary>
        /// Tag passed to every logger call in this class.
        /// </summary>
        private const string LogTag = "AndroidBlePairingManager";
        /**
        * Defines the maximum amount of time to wait for bonding in milliseconds.
        */
        private const int BondingTimeout = 15000;

        /*
         * Defines the default connection timeout of 5 seconds to be used for the very first
         * connection attempt with HI.
         */
        private const int ConnectTimeOut = 5000;

        /// <summary>
        /// Public static handler that this class itself never raises or assigns.
        /// </summary>
        public static EventHandler OnSuccessfulBond;

        private readonly IAndroidBleAdapter _androidBleAdapter;
        private readonly IBleAdapter _bleAdapter;
        private readonly IBleAnswerParser _bleAnswerParser;
        private readonly IBlePairingManager _blePairingManager;
        private readonly IFoundationConfigurationManager _configurationManager;
        /// <summary>
        /// Output of the last GetDiscoveredDevices call; Pair reads entries from it by index, so it
        /// must not be cleared between the two calls.
        /// </summary>
        private readonly IList<DiscoveredHi> _discoverableDeviceList;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the receiver for the device currently being bonded; BondToHis replaces it for each
        /// device and unregisters it before moving on.
        /// </summary>
        private BluetoothBondBroadcastReceiver _broadcastReceiver;
        /// <summary>
        /// Merged paired and scanned devices from the last discovery; the id stored in each
        /// ConnectableHi is a position in this list.
        /// </summary>
        private IList<IDevice> _currentlyAvailableDeviceList;
        private readonly PairedHis _pairedHis;

        public AndroidPairingManager(IBleAdapter bleAdapter,
            IAndroidBleAdapter androidBleAdapter,
            IFoundationConfigurationManager configurationManager,
            IBleAnswerParser bleAnswerParser,
            IBlePairingManager blePairingManager,
            ILogger logger,
            PairedHis pairedHis)
        {
            _bleAdapter = bleAdapter;
            _androidBleAdapter = androidBleAdapter;
            _configurationManager = configurationManager;
            _bleAnswerParser = bleAnswerParser;
            _blePairingManager = blePairingManager;
            _logger = logger;
            _pairedHis = pairedHis;

            // Both lists start empty, so Pair before any discovery has nothing to select from.
            _currentlyAvailableDeviceList = new List<IDevice>();
            _discoverableDeviceList = new List<DiscoveredHi>();
        }

        /**
         * Returns the list of devicesTobeConnected from Binaural Hi's.
         * if the bi-nativeHis has only one Hi Device paired to the mobile, that device is returned in the list.
         * If the bi-nativeHis has both the device paired to the mobile, both are returned in the list.
         * Only the side of the Hi configured on the Pair Device Screen is returned in the list for unilateral states.
         */
        public IList<IDevice> GetDevicesToBeConnected(EnumEarSide earSide = EnumEarSide.Undefined)
        {
            // Configured addresses and paired device Ids are both upper-cased, so matching ignores
            // letter case.
            var leftHiAddress = _configurationManager.RfAddressLeft?.ToUpper();
            var rightHiAddress = _configurationManager.RfAddressRight?.ToUpper();

            var devicesTobePaired = new List<IDevice>();

            var pairedDevices = new Dictionary<string, IDevice>();
            // Builds an Id-to-device map of the devices Android reports as paired, used for the
            // lookups below.
            foreach (var device in _bleAdapter.GetPairedDevicesAndroid())
            {
                pairedDevices.Add(device.Id.ToString().ToUpper(), device);
            }

            // Undefined selects both sides; LeftEar or RightEar selects only that side's
            // configured address.
            if (EnumEarSide.LeftEar == earSide || EnumEarSide.Undefined == earSide)
            {
                if (!string.IsNullOrEmpty(leftHiAddress))
                {
                    if (pairedDevices.ContainsKey(leftHiAddress))
                        devicesTobePaired.Add(pairedDevices[leftHiAddress]);
                }
            }

            if (EnumEarSide.RightEar == earSide || EnumEarSide.Undefined == earSide)
            {
                if (!string.IsNullOrEmpty(rightHiAddress))
                {
                    if (pairedDevices.ContainsKey(rightHiAddress))
                        devicesTobePaired.Add(pairedDevices[rightHiAddress]);
                }
            }

            /*
             * Case where binaural rf is true along with pair or no interaction settings.
             */
            if (IsBinaural())
            {
                // Binaural with no side requested returns only when both sides are paired; e.g.
                // Left and Right both found gives Count 2 and both are returned.
                if (EnumEarSide.Undefined == earSide && 2 == devicesTobePaired.Count)
                    return devicesTobePaired;

                // A single found device is also accepted in binaural mode, for either a requested
                // side or Undefined with only one side paired.
                if (1 == devicesTobePaired.Count)
                    return devicesTobePaired;
            }
            else
            {
                // Outside binaural mode exactly one device is needed; finding two returns null.
                if (1 == devicesTobePaired.Count)
                    return devicesTobePaired;
            }

            /*
             * Re-pairing not possible. Ideally the control is not expected to pass through here
             * as the re-pairing status is reported either from scan manager or the UI ahead of 
             * this method call itself.
             */
            return null;
        }

        /**
         * Returns a list of all available HI device's as a list of DiscoveredHi object.
         */
        public async Task<IList<DiscoveredHi>> GetDiscoveredDevices()
        {
            // Clears the results of any earlier discovery, so each call starts fresh.
            _currentlyAvailableDeviceList.Clear();
            _discoverableDeviceList.Clear();
            IList<ConnectableHi> connectableDeviceList = new List<ConnectableHi>();

            var devices = await _bleAdapter.GetDevices();

            // Paired devices come first; each scanned device is appended only if no device with
            // its Id is already listed, so every Id appears once.
            _currentlyAvailableDeviceList = _bleAdapter.GetPairedDevicesAndroid();
            foreach (var newDevice in devices)
            {
                if (!_currentlyAvailableDeviceList.Any(device => device.Id == newDevice.Id))
                    _currentlyAvailableDeviceList.Add(newDevice);
            }

            // Each device is visited in turn and connected one at a time, so a run takes up to the
            // 5 s timeout per unreachable device.
            for (int i = 0; i < _currentlyAvailableDeviceList.Count; i++)
            {
                /*
                 * for the very first connection, set connectableOnInitialTry to false, so that multiple connection retries are attempted to 
                 * compensate the Android defect of masking all BLE pheripheral device as conected.
                 */
                bool isConnectSuccess = false;
                try
                {
                    // A timeout or any other connection error is logged and leaves
                    // isConnectSuccess false, so that device is skipped and the loop continues.
                    isConnectSuccess = await _bleAdapter.ConnectWithTimeout(_currentlyAvailableDeviceList[i], ConnectTimeOut, false);
                }
                catch (TaskCanceledException taskCanceledEx)
                {
                    _logger.File(LogTag, "Connection has been timed out for the initial connection try with " + _currentlyAvailableDeviceList[i].Name);
                    _logger.File(LogTag, taskCanceledEx.Message + taskCanceledEx.StackTrace);
                }
                catch (Exception exception)
                {
                    _logger.File(LogTag, "Exception thrown at initial connection try with " + _currentlyAvailableDeviceList[i].Name);
                    _logger.File(LogTag, exception.Message + exception.StackTrace);
                }

                if (isConnectSuccess)
                {
                    try
                    {
                        // ReadConnectedHi handles its own read errors, so Disconnect runs even
                        // when the read fails; only a failure inside Disconnect reaches this
                        // catch.
                        await ReadConnectedHi(i, connectableDeviceList);
                        await _bleAdapter.Disconnect(_currentlyAvailableDeviceList[i]);
                    }
                    catch (Exception exception)
                    {
                        _logger.Log(LogTag, "Unable to disconnect " + _currentlyAvailableDeviceList[i].Name + " Stack trace = " + exception.Message + exception.StackTrace);
                    }
                }
            }

            // Only devices whose reads succeeded are in connectableDeviceList, so devices that
            // could not be reached never show up as entries.
            CreateDiscoverableHiList(connectableDeviceList);
            return _discoverableDeviceList;
        }

        /**
         * 
         * Pairs the device from DiscoveredHi list selected by the user from GetDiscoveredDevices().
         */
        public async Task<EnumBlePairingStatus> Pair(int selctedDiscoveredDeviceId)
        {
            // Looks up the chosen entry's GUIDs in the merged device list from the last discovery;
            // a GUID with no matching device is left out.
            IList<IDevice> devicesTobePaired = new List<IDevice>();
            IList<string> listedHiGuids = new List<string>();
            listedHiGuids = _discoverableDeviceList[selctedDiscoveredDeviceId].Guids;
            foreach (var listedHiGuid in listedHiGuids)
            {
                foreach (var deviceTobePaired in _currentlyAvailableDeviceList)
                {
                    // Comparison is case-insensitive because both sides are upper-cased.
                    if (listedHiGuid.ToUpper().Equals(deviceTobePaired.Id.ToString().ToUpper()))
                    {
                        devicesTobePaired.Add(deviceTobePaired);
                        break;
                    }
                }
            }

            // Any bonding failure stops pairing before the RF flag is set or a connection is
            // attempted.
            var isBondingSuccessful = await BondToHis(devicesTobePaired);
            if (!isBondingSuccessful)
                return EnumBlePairingStatus.AndroidBondFailed;

            // The RF state flag is set only once every device is bonded, just before the
            // connection attempt.
            SetHiRfStateFlag(true);
            return await ConnectToHis(devicesTobePaired);
        }

        /**
         * Re-pairs the previously paired devices.
         */
        public async Task<EnumBlePairingStatus> Repair()
        {
            // If at least one stored Hi exists, both are passed in left-then-right order, so one
            // of the two entries can be null.
            if (null != _pairedHis.RightHi || null != _pairedHis.LeftHi)
            {
                return await _blePairingManager.Pair(new List<IDevice>()
                {
                    _pairedHis.LeftHi,
                    _pairedHis.RightHi
                });
            }
            // With no stored Hi the pairing manager's parameterless Pair is used.
            return await _blePairingManager.Pair();
        }

        /**
         * Unpairs the devices connected earlier to the mobile.
         */
        public async Task Unpair()
        {
            await _blePairingManager.Unpair();
        }

        /// <summary>
        /// Bonds devices one by one and stops at the first failure, returning false without trying
        /// the rest; devices already bonded are skipped, and an empty list returns true.
        /// </summary>
        private async Task<bool> BondToHis(IList<IDevice> devicesTobeConnected)
        {
            foreach (var deviceTobeBonded in devicesTobeConnected)
            {
                if (!_androidBleAdapter.IsBleDeviceBonded(deviceTobeBonded))
                {
                    // Each device gets its own completion source and receiver.
                    var tsBondingCompletionSource = new TaskCompletionSource<bool>();

                    _broadcastReceiver = new BluetoothBondBroadcastReceiver(tsBondingCompletionSource);
                    // The receiver is registered for bond-state broadcasts before CreateBond is
                    // called, so a quick state change is not missed.
                    AppData.Context.RegisterReceiver(_broadcastReceiver, new IntentFilter(BluetoothDevice.ActionBondStateChanged));

                    if (!await Bond(deviceTobeBonded, tsBondingCompletionSource))
                    {
                        // The receiver is unregistered on both the failure and the success path
                        // before the next device is handled.
                        AppData.Context.UnregisterReceiver(_broadcastReceiver);
                        return false;
                    }
                    AppData.Context.UnregisterReceiver(_broadcastReceiver);
                }
            }
            return true;
        }

        /// <summary>
        /// The result comes from whichever finishes first: the broadcast receiver completing the
        /// source, or the 15000 ms timeout setting it to false.
        /// </summary>
        private async Task<bool> Bond(IDevice deviceTobeBonded, TaskCompletionSource<bool> tsBondingCompletionSource)
        {
            using (var timeout = new CancellationTokenSource(BondingTimeout))
            {
                _androidBleAdapter.CreateBond(deviceTobeBonded);
                // TrySetResult does not throw if the receiver has already set a result, and the
                // IsCompleted check keeps a timeout after success from logging a false failure.
                timeout.Token.Register(() =>
                {
                    if (!tsBondingCompletionSource.Task.IsCompleted)
                    {
                        _logger.File(LogTag, "Bonding with " + deviceTobeBonded.Name + " has failed");
                        tsBondingCompletionSource.TrySetResult(false);
                    }
                });

                // The CancellationTokenSource is disposed only after the await, so the timeout
                // stays active for the whole wait.
                return await tsBondingCompletionSource.Task;
            }
        }

        /// <summary>
        /// Reads firmware revision, ear side and both Hi ids from the device at position id; on
        /// success it adds one ConnectableHi and returns true, on any exception it logs and returns
        /// false with nothing added.
        /// </summary>
        private async Task<bool> ReadConnectedHi(int id, IList<ConnectableHi> connectableDeviceList)
        {
            bool isReadSuccessful = false;
            try
            {
                // DIS Device Service
                var deviceInfoService = await _bleAdapter.GetService(_currentlyAvailableDeviceList[id],
                    "0000180A-0000-1000-8000-00805F9B34FB");
                var firmwareRevCharacteristic = await _bleAdapter.GetCharacteristic(deviceInfoService,
                    "00002A26-0000-1000-8000-00805F9B34FB");
                var firmwareRevValue = await _bleAdapter.Read(firmwareRevCharacteristic);
                string firmwareRevision =
                    _bleAnswerParser.Parse("00002A26-0000-1000-8000-00805F9B34FB", firmwareRevValue);

                // TALTALIN HI Service 
                IService taltalinHiService;
                // The firmware revision picks the Hi service; e.g. "6.1" or "7.0" uses
                // TaltalinHiServiceV6, while "5.3" or any other value uses TaltalinHiServiceV5.
                if (firmwareRevision.StartsWith("6.") || firmwareRevision.StartsWith("7."))
                    taltalinHiService =
                        await _bleAdapter.GetService(_currentlyAvailableDeviceList[id],
                            HiInformation.TaltalinHiServiceV6);
                else
                    taltalinHiService = await _bleAdapter.GetService(_currentlyAvailableDeviceList[id],
                        HiInformation.TaltalinHiServiceV5);

                // All three characteristics are fetched before any is read, so a missing one fails
                // the whole read before any value is parsed.
                var earCharacteristic = await _bleAdapter.GetCharacteristic(taltalinHiService,
                    "8B8246C8-0F0C-40BB-B422-3770FA72A864");
                var hiIdCharacteristic = await _bleAdapter.GetCharacteristic(taltalinHiService,
                    "8B82F55D-0F0C-40BB-B422-3770FA72A864");
                var partnerHiIdCharacteristic = await _bleAdapter.GetCharacteristic(taltalinHiService,
                    "8B820369-0F0C-40BB-B422-3770FA72A864");

                var earValue = await _bleAdapter.Read(earCharacteristic);
                var hiIdValue = await _bleAdapter.Read(hiIdCharacteristic);
                var partnerHiIdValue = await _bleAdapter.Read(partnerHiIdCharacteristic);

                int earPosition = _bleAnswerParser.Parse("8B8246C8-0F0C-40BB-B422-3770FA72A864", earValue);
                string hiId = _bleAnswerParser.Parse("8B82F55D-0F0C-40BB-B422-3770FA72A864", hiIdValue);
                string partnerHiId = _bleAnswerParser.Parse("8B820369-0F0C-40BB-B422-3770FA72A864", partnerHiIdValue);
                // Only an ear position of 0 means left; every other value maps to RightEar.
                EnumEarSide side = earPosition == 0 ? EnumEarSide.LeftEar : EnumEarSide.RightEar;
                // The stored id is the index into _currentlyAvailableDeviceList and the Guid is
                // the device Id string, which Pair later matches back to the device.
                connectableDeviceList.Add(new ConnectableHi(id,
                    hiId,
                    partnerHiId,
                    side,
                    _currentlyAvailableDeviceList[id].Name,
                    _currentlyAvailableDeviceList[id].Id.ToString(),
                    _currentlyAvailableDeviceList[id].Rssi));
                isReadSuccessful = true;
            }
            catch (InvalidOperationException invalidOperationEx)
            {
                _logger.File(LogTag, "InvalidOperationException occured in Read() at initail connection with" + _currentlyAvailableDeviceList[id].Name);
                _logger.File(LogTag, invalidOperationEx.Message + invalidOperationEx.StackTrace);
            }
            catch (CharacteristicReadException characteristicReadEx)
            {
                _logger.File(LogTag, "CharacteristicReadException occured in Read() at initail connection with" + _currentlyAvailableDeviceList[id].Name);
                _logger.File(LogTag, characteristicReadEx.Message + characteristicReadEx.StackTrace);
            }
            catch (Exception exception)
            {
                _logger.File(LogTag, "Unknown Exception occured in Read() at initail connection with" + _currentlyAvailableDeviceList[id].Name);
                _logger.File(LogTag, exception.Message + exception.StackTrace);
            }

            return isReadSuccessful;
        }

        /// <summary>
        /// Writes IsHiInRfState while AppMode is switched to BinauralInteraction, then puts the
        /// previous mode back so callers see AppMode unchanged.
        /// </summary>
        private void SetHiRfStateFlag(bool state)
        {
            EnumAppMode oldAppMode = _configurationManager.AppMode;
            _configurationManager.AppMode = EnumAppMode.BinauralInteraction;
            _configurationManager.IsHiInRfState = state;
            _configurationManager.AppMode = oldAppMode;
        }

        /// <summary>
        /// Reads IsBinuaralPairing with AppMode set to BinauralInteraction, then restores the
        /// previous mode before returning.
        /// </summary>
        private bool IsBinaural()
        {
            EnumAppMode oldAppMode = _configurationManager.AppMode;
            _configurationManager.AppMode = EnumAppMode.BinauralInteraction;
            bool isBinaural = _configurationManager.IsBinuaralPairing;
            _configurationManager.AppMode = oldAppMode;
            return isBinaural;
        }

        /**
         * Creates the list of Hi available to connect later. 
         * Hi that are partners of each other are combined into a single entry.
         */
        private void CreateDiscoverableHiList(IList<ConnectableHi> connectableDeviceList)
        {
            // Keep track of all those Hi who has a PartnerHiId
            IList<int> silabPartnerHiIndex = new List<int>();

            // Each entry in _discoverableDeviceList gets its index i in connectableDeviceList.
            for (int i = 0; i < connectableDeviceList.Count; i++)
            {
                // Case for unilateral Hi, add it without any special logic of checking partner Hi
                if (connectableDeviceList[i].PartnerHiId.Equals(""))
                {
                    _discoverableDeviceList.Add(new DiscoveredHi(connectableDeviceList[i].EarSide,
                        connectableDeviceList[i].HiName, i, true,
                        new List<string>() { connectableDeviceList[i].Guid },
                        new Dictionary<EnumEarSide, int>() { { connectableDeviceList[i].EarSide, connectableDeviceList[i].RssiSignalStrength } }));
                    continue;
                }

                // unsupportedBimodalLeft and Right pair of hi's.
                if (silabPartnerHiIndex.Contains(i))
                    continue;

                // Example: A (HiId 1, PartnerHiId 2) and B (HiId 2, PartnerHiId 1). At i=0, j=1
                // finds B's PartnerHiId equal to A's HiId, adds one combined entry with A's name
                // and both GUIDs, and marks index 1; at i=1 B is skipped.
                bool isHiInRepairingState = false;
                bool isPartnerHiFound = false;
                // see if this Hi is in setup state and has a partner Hi
                for (int j = 0; j < connectableDeviceList.Count; j++)
                {
                    // in re-pairing state, cannot connect to another Hi.
                    if (connectableDeviceList[i].HiId.Equals(connectableDeviceList[i].PartnerHiId))
                    {
                        isHiInRepairingState = true;
                        break;
                    }

                    if (connectableDeviceList[i].HiId.Equals(connectableDeviceList[j].PartnerHiId))
                    {
                        // Combined entries use UnsupportedBimodal as their side, pass false as the
                        // fourth argument, and record each device's RSSI under its own ear side.
                        _discoverableDeviceList.Add(new DiscoveredHi(EnumEarSide.UnsupportedBimodal,
                            connectableDeviceList[i].HiName,
                            i,
                            false,
                            new List<string>() { connectableDeviceList[i].Guid, connectableDeviceList[j].Guid },
                            new Dictionary<EnumEarSide, int>() { { connectableDeviceList[i].EarSide, connectableDeviceList[i].RssiSignalStrength }, { connectableDeviceList[j].EarSide, connectableDeviceList[j].RssiSignalStrength } }));
                        silabPartnerHiIndex.Add(j);
                        isPartnerHiFound = true;
                        break;
                    }
                }

                if (isPartnerHiFound)
                    continue;

                // add other unilateral Hi
                _discoverableDeviceList.Add(new DiscoveredHi(connectableDeviceList[i].EarSide,
                    connectableDeviceList[i].HiName, i, isHiInRepairingState,
                    new List<string>() { connectableDeviceList[i].Guid },
                    new Dictionary<EnumEarSide, int>() { { connectableDeviceList[i].EarSide, connectableDeviceList[i].RssiSignalStrength } }));
            }
        }

        /// <summary>
        /// Passes the pairing manager's status through unchanged, except that
        /// AndroidConnectionSocketNotCreated is reported as AndroidAssociationFailed.
        /// </summary>
        private async Task<EnumBlePairingStatus> ConnectToHis(IList<IDevice> devicesTobeConnected)
        {
            var status = await _blePairingManager.Pair(devicesTobeConnected);

            // Android associdation failed to create connection
            if (EnumBlePairingStatus.AndroidConnectionSocketNotCreated == status
                || EnumBlePairingStatus.AndroidAssociationFailed == status)
            {
                return EnumBlePairingStatus.AndroidAssociationFailed;
            }
            return status;
        }

    }
}
