using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BluetoothLE.Core.BusinessLayer.AnswerParser;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.DataFetchingService;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.PairingManager
{
    /// <summary>
    /// RF-pairs hearing instruments: connects them, tells their sides by the ear characteristic, fills
    /// PairedHis and its characteristic cache, stores the pairing (RfAddressLeft, RfAddressRight as
    /// IDevice.Id.ToString() or null, PairedHiSide, IsBinuaralPairing) and AppMode Rf, reads and
    /// stores the config file and starts the battery, OBLE volume and Fb4H notifications.
    /// </summary>
    public class BlePairingManager : IBlePairingManager
    {
        private const string LogTag = "BlePairingManager";
        private const int ConnectionTimeout = 5000;
        private const string EarUuid = "8B8246C8-0F0C-40BB-B422-3770FA72A864";
        private readonly IBleAdapter _bleAdapter;
        private readonly IBleAnswerParser _bleAnswerParser;
        private readonly IBleNotificationManager _bleNotificationManager;
        private readonly IFoundationConfigurationManager _configurationManager;
        private readonly ILogger _logger;
        private readonly PairedHis _pairedHis;
        private readonly object _lockObject = new object();
        private bool _isPairing;

        public BlePairingManager(IBleAdapter bleAdapter, IBleAnswerParser bleAnswerParser, IBleNotificationManager bleNotificationManager,
            IFoundationConfigurationManager configurationManager, ILogger logger, PairedHis pairedHis)
        {
            _bleAdapter = bleAdapter;
            _bleAnswerParser = bleAnswerParser;
            _bleNotificationManager = bleNotificationManager;
            _configurationManager = configurationManager;
            _logger = logger;
            _pairedHis = pairedHis;
        }

        /// <summary>
        /// Fails unless every stored address is among the system's paired devices, so a partial
        /// find never overwrites a binaural pairing.
        /// </summary>
        public async Task<EnumBlePairingStatus> Pair()
        {
            var addresses = new[] { _configurationManager.RfAddressLeft, _configurationManager.RfAddressRight }
                .Where(address => !string.IsNullOrEmpty(address)).Select(address => address.ToUpper()).ToList();
            var devices = _bleAdapter.GetPairedDevicesAndroid()
                .Where(device => addresses.Contains(device.Id.ToString().ToUpper())).ToList();
            if (0 == devices.Count || devices.Count != addresses.Count)
            {
                return EnumBlePairingStatus.AndroidConnectionSocketNotCreated;
            }
            return await Pair(devices);
        }

        /// <summary>
        /// Every given device must connect and report a side of its own, or nothing is stored. A
        /// config file that cannot be read is only logged.
        /// </summary>
        public async Task<EnumBlePairingStatus> Pair(IList<IDevice> devices)
        {
            lock (_lockObject)
            {
                if (_isPairing)
                {
                    return EnumBlePairingStatus.PairingInProgress;
                }
                _isPairing = true;
            }

            try
            {
                var his = new Dictionary<EnumEarSide, IDevice>();
                var givenDevices = devices.Where(device => device != null).ToList();
                foreach (var device in givenDevices)
                {
                    if (DeviceState.Connected != device.State && !await _bleAdapter.ConnectWithTimeout(device, ConnectionTimeout))
                    {
                        return EnumBlePairingStatus.AndroidConnectionSocketNotCreated;
                    }

                    // Firmware that only offers the older (V5) service lacks the one that control
                    // commands, OBLE volume and config file use, so it fails validation.
                    var hiService = await _bleAdapter.GetService(device, Services.TaltalinHi);
                    if (null == hiService)
                    {
                        return EnumBlePairingStatus.FirmwareValidationFailed;
                    }
                    var earCharacteristic = await _bleAdapter.GetCharacteristic(hiService, EarUuid);
                    int earPosition = _bleAnswerParser.Parse(EarUuid, await _bleAdapter.Read(earCharacteristic));
                    his[0 == earPosition ? EnumEarSide.Left : EnumEarSide.Right] = device;
                }

                if (0 == his.Count || his.Count != givenDevices.Count)
                {
                    return EnumBlePairingStatus.AndroidAssociationFailed;
                }

                // Notifications of an earlier pairing run on the old characteristics, so they stop
                // before the cache is refilled.
                _bleNotificationManager.UnRegisterNotifications();
                _pairedHis.ResetHis();
                _pairedHis.ClearCharacteristics();
                his.TryGetValue(EnumEarSide.Left, out var leftHi);
                his.TryGetValue(EnumEarSide.Right, out var rightHi);
                _pairedHis.SetHi(EnumEarSide.Left, leftHi);
                _pairedHis.SetHi(EnumEarSide.Right, rightHi);

                _configurationManager.RfAddressLeft = leftHi?.Id.ToString();
                _configurationManager.RfAddressRight = rightHi?.Id.ToString();
                _configurationManager.IsBinuaralPairing = 2 == his.Count;
                _configurationManager.PairedHiSide = 2 == his.Count ? EnumEarSide.Both : his.Keys.First();

                foreach (var hi in _pairedHis.GetList())
                {
                    await CacheCharacteristic(hi, "0000180F-0000-1000-8000-00805F9B34FB", "00002A19-0000-1000-8000-00805F9B34FB");
                    await CacheCharacteristic(hi, Services.TaltalinHi, "8B820C6D-0F0C-40BB-B422-3770FA72A864");
                    await CacheCharacteristic(hi, Services.TaltalinHi, "C8F73C59-21B2-45B8-87F8-BD49A13EFF49");
                }

                await ReadConfigFileAndStartNotifications();
                _configurationManager.AppMode = EnumAppMode.Rf;
                return EnumBlePairingStatus.PairingSuccess;
            }
            catch (Exception exception)
            {
                _logger.File(LogTag, "Pairing failed\n" + exception.Message + "\n" + exception.StackTrace);
                return EnumBlePairingStatus.AndroidAssociationFailed;
            }
            finally
            {
                _isPairing = false;
            }
        }

        /// <summary>
        /// Forgets the pairing and disconnects. AppMode is Uninitialized while disconnecting, so the
        /// connection manager does not reconnect; afterwards it is Acoustic if acoustic pairing is done.
        /// </summary>
        public async Task Unpair()
        {
            _bleNotificationManager.UnRegisterNotifications();
            var his = _pairedHis.GetList();
            _pairedHis.ResetHis();
            _pairedHis.ClearCharacteristics();
            _configurationManager.RfAddressLeft = null;
            _configurationManager.RfAddressRight = null;
            _configurationManager.PairedHiSide = EnumEarSide.None;
            _configurationManager.IsBinuaralPairing = false;

            _configurationManager.AppMode = EnumAppMode.Uninitialized;
            foreach (var hi in his)
            {
                await _bleAdapter.Disconnect(hi);
            }
            if (_configurationManager.IsAcousticPairingDone)
            {
                _configurationManager.AppMode = EnumAppMode.Acoustic;
            }
        }

        private async Task CacheCharacteristic(IDevice hi, string serviceUuid, string characteristicUuid)
        {
            var service = await _bleAdapter.GetService(hi, serviceUuid);
            _pairedHis.SetCharacteristic(hi, characteristicUuid, await _bleAdapter.GetCharacteristic(service, characteristicUuid));
        }

        /// <summary>
        /// The managers reach back to this class through the container, so they are resolved here
        /// rather than injected.
        /// </summary>
        private async Task ReadConfigFileAndStartNotifications()
        {
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                var dataFetchingService = scope.Resolve<IDataFetchingService>();
                try
                {
                    var configFile = await dataFetchingService.ReadConfigFile(_pairedHis.GetMasterHi());
                    scope.Resolve<IConfigFileManager>().SaveConfigFile(configFile);
                }
                catch (DataFetchingException dataFetchingException)
                {
                    _logger.File(LogTag, "Config file not read\n" + dataFetchingException.Message);
                }

                var batteryStatusManager = scope.Resolve<IBatteryStatusManager>();
                var obleVolumeManager = scope.Resolve<IObleVolumeManager>();
                foreach (var hi in _pairedHis.GetList())
                {
                    await batteryStatusManager.RegisterBatteryStatus(hi);
                    await obleVolumeManager.RegisterObleVolume(hi);
                }
                await dataFetchingService.RegisterFb4HNotification(_pairedHis.GetMasterHi());
            }
        }
    }
}
