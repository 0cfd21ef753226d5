using BluetoothLE.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Configuration;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// BluetoothLE Adapter intrface for scanning and connecting with HiLight and Hi.
    /// </summary>
    /// Refer https://github.com/xabre/xamarin-bluetooth-le for sample application.
    public class BleAdapter : IBleAdapter
    {
        #region private parameters

        private const int DelayToConnect = 500;
        private const string LogTag = "BleAdapter";
        private static readonly IAdapter _adapter = CrossBluetoothLE.Current.Adapter;
        private static readonly IBluetoothLE _bluetoothLe = CrossBluetoothLE.Current;
        private readonly Foundation.Core.BusinessLayer.Logger.ILogger _logger;
        private const string TaltalinCompanyIdentifier = "0295";
        /// <summary>
        /// Concurrent, as notifications read it on the BLE thread while StartNotify and StopNotify
        /// change it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Action<string, string, byte[]>> _notificationDictionary;
        private Action<IDevice, EnumBleConnectionState> _connectionChangeCallback;

        private int HiScanDuration = 5000;
        private bool _resultManufacturerSpecificData;
        private bool _resultUuidsIncomplete128Bit;
        private readonly object _lockObject = new object();

        #endregion private parameters

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BleAdapter"/>BleAdapter class
        /// </summary>
        /// <param name="logger">logger instance</param>
        public BleAdapter(Foundation.Core.BusinessLayer.Logger.ILogger logger)
        {
            _logger = logger;
            _notificationDictionary = new ConcurrentDictionary<Guid, Action<string, string, byte[]>>();
        }

        #endregion constructor

        #region IBleAdapter interface funtions

        /// <summary>
        /// This function would be invoked for connecting to device with given time period
        /// </summary>
        /// <param name="device">device to be connected</param>
        /// <param name="timeOut">time out in milliseconds to connect to the device</param>
        /// <param name="isAutoConnectable"> flag for making the connection to autoConnect or manualConnect </param>
        /// <returns>returns true if the connection was successful else false</returns>
        public async Task<bool> ConnectWithTimeout(IDevice device, int timeOut, bool isAutoConnectable = false)
        {
            int connectionTry = 0;
            int maxConnectionTry = 6;
            _logger.File(LogTag, "*--Connection try started with the device--" + device.Name + "--device id : " + device.Id + "--*");

            do
            {
                try
                {
                    using (CancellationTokenSource reconnectCancelToken = new CancellationTokenSource(timeOut))
                    {
                        // The counter is raised before the connect call, so the catch block sees
                        // the number of the attempt that just failed.
                        _logger.File(LogTag, "*--Connection try count--" + ++connectionTry + "-- started--*");
                        await _adapter.ConnectToDeviceAsync(device, new ConnectParameters(isAutoConnectable), reconnectCancelToken.Token);
                    }

                    if (DeviceState.Connected == device.State)
                    {
                        _logger.File(LogTag, "*--Connection is successful at attempt number : " + connectionTry + "--device name :" + device.Name + "--device id : " + device.Id + "--*");
                        return true;
                    }
                    else
                    {
                        _logger.File(LogTag, "*--Connection try count--" + connectionTry + "--failed--*");
                    }
                }
                catch (Exception)
                {
                    // Once the sixth attempt throws, this returns false without running the loop
                    // condition again.
                    if (connectionTry >= maxConnectionTry)
                    {
                        _logger.File(LogTag, "*--Connection is unsuccessful with the device : " + device.Name + "--device id : " + device.Id + "--after 6 attempts --*");
                        return false;
                    }
                    else
                    {
                        _logger.File(LogTag, "*--Connection try count--" + connectionTry + "--failed--*");
                    }
                }
            } while (connectionTry < maxConnectionTry);

            _logger.File(LogTag, "*--Connection is unsuccessful with the device : " + device.Name + "--device id : " + device.Id + "--after 6 attempts --*");
            return false;
        }

        /// <summary>
        /// Gets the state of the BluetoothLE
        /// </summary>
        /// <returns>true on turned on and false on turned off</returns>
        public bool GetBleState()
        {
            bool isBluetoothOn = true;
            if (!(BluetoothState.On == _bluetoothLe.State))
            {
                isBluetoothOn = false;
            }
            return isBluetoothOn;
        }

        /// <summary>
        /// Check wether the device is connected or not
        /// </summary>
        /// <param name="device">the device to be checked if its connected</param>
        /// <returns>true if the device is connected , false if the device is not connected</returns>
        public bool IsDeviceConnected(IDevice device)
        {
            return (DeviceState.Connected == device.State);
        }

        /// <summary>
        /// Returns the list of discovered devices
        /// </summary>
        /// <param name="guids">guid of the service</param>
        /// <param name="hiScanDuration">scan duration needed to find hi</param>
        /// <returns>returns list of all devices that are discovered during the scan</returns>
        public async Task<IList<IDevice>> GetDevices(Guid[] guids = null, int hiScanDuration = 0)
        {
            IList<IDevice> devices = new List<IDevice>();
            if (0 == hiScanDuration)
            {
                if (EnumPlatform.Android == AppData.ApplicationPlatform)
                {
                    devices = await GetDevicesAndroid(guids);
                }
                else if (EnumPlatform.IOS == AppData.ApplicationPlatform)
                {
                    devices = await GetDevicesIos(guids);
                }
            }
            else
            {
                if (EnumPlatform.Android == AppData.ApplicationPlatform)
                {
                    HiScanDuration = hiScanDuration;
                    devices = await GetAllDevicesAndroid();
                }
                else if (EnumPlatform.IOS == AppData.ApplicationPlatform)
                {
                    devices = await GetDevicesIos(guids);
                }
            }
            return devices;
        }

        /// <summary>
        /// Returns the paired bluetoothLE devices
        /// </summary>
        /// <returns>returns the list of paired bluetoothLE devices</returns>
        public List<IDevice> GetPairedDevicesAndroid()
        {
            return _adapter.GetSystemConnectedOrPairedDevices();
        }

        /// <summary>
        /// This fucntion would be invoked to connect to the device once
        /// </summary>
        /// <param name="device">device to be connected</param>
        /// <param name="isAutoConnect">flag for auto-connect</param>
        /// <returns>returns true if the connection was successful else false</returns>
        public async Task<bool> Connect(IDevice device, bool isAutoConnect = false)
        {
            try
            {
                await _adapter.ConnectToDeviceAsync(device, new ConnectParameters(isAutoConnect));
                return (device.State == DeviceState.Connected);
            }
            catch (DeviceConnectionException dce)
            {
                throw new BluetoothLeException("DeviceConnectionException occured in Connect()", dce);
            }
            catch (Exception e)
            {
                throw new Exception("An unknown exception occured in Connect()", e);
            }
        }

        /// <summary>
        /// This fucntion is to be called when the device has to be disconnected
        /// </summary>
        /// <param name="device">device to be disconnected</param>
        public async Task Disconnect(IDevice device)
        {
            try
            {
                await _adapter.DisconnectDeviceAsync(device);
            }
            catch (Exception e)
            {
                _logger.File("BleAdapter-*-Token cancellation is handled-*-", e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Invoked to read a service from the device
        /// </summary>
        /// <param name="connectedDevice">the device from which the service has to be read</param>
        /// <param name="serviceUuid">the service's guid</param>
        /// <returns>Returns the service on sucess</returns>
        public async Task<IService> GetService(IDevice connectedDevice, string serviceUuid)
        {
            if (DeviceState.Connected == connectedDevice.State)
            {
                return await connectedDevice.GetServiceAsync(Guid.Parse(serviceUuid));
            }
            return null;
        }

        /// <summary>
        /// Invoked to read a characteristic from the service
        /// </summary>
        /// <param name="service">the service from which the characteristic has to be read</param>
        /// <param name="characteristicUuid">the characteristic's guid</param>
        /// <returns>Returns the characteristic on sucess</returns>
        public async Task<ICharacteristic> GetCharacteristic(IService service, string characteristicUuid)
        {
            if (null != service)
            {
                return await service.GetCharacteristicAsync(Guid.Parse(characteristicUuid));
            }
            return null;
        }

        /// <summary>
        /// Invoked to read data from the charcteristic
        /// </summary>
        /// <param name="characteristic">charcteristics from where the data needs to be read</param>
        /// <returns>returns the data</returns>
        public async Task<byte[]> Read(ICharacteristic characteristic)
        {
            byte[] responseData = new byte[0];
            try
            {
                if (null != characteristic)
                {
                    _logger.Log(LogTag, "read characteristic : " + characteristic.Id.ToString());
                    responseData = await characteristic.ReadAsync();
                    _logger.Log(LogTag, "Read data: " + characteristic.StringValue);
                }
            }
            catch (InvalidOperationException ioe)
            {
                throw new BluetoothLeException("InvalidOperationException occured in Read() ", ioe);
            }
            catch (CharacteristicReadException cre)
            {
                throw new BluetoothLeException("CharacteristicReadException occured in Read() ", cre);
            }
            catch (Exception e)
            {
                throw new BluetoothLeException("Exception occured in Read() ", e);
            }
            return responseData;
        }

        /// <summary>
        /// Invoked to wirte data to the charcteristic
        /// </summary>
        /// <param name="characteristic">characteristic where the data has to be written</param>
        /// <param name="dataBytes">the data which has to be written</param>
        /// <returns>wirte operation status</returns>
        public async Task<bool> Write(ICharacteristic characteristic, byte[] dataBytes)
        {
            bool result;
            try
            {
                if (null != characteristic)
                {
                    result = await characteristic.WriteAsync(dataBytes);
                }
                else
                {
                    result = false;
                }
                _logger.Log(LogTag, (result ? "Data written successfully" : "Write data to characteristic failed"));
            }
            catch (InvalidOperationException ioe)
            {
                throw new BluetoothLeException("InvalidOperationException occured in Write() ", ioe);
            }
            catch (ArgumentNullException ane)
            {
                throw new BluetoothLeException("ArgumentNullException occured in Write() ", ane);
            }
            catch (Exception e)
            {
                throw new BluetoothLeException("Exception occured in Write() ", e);
            }
            return result;
        }

        /// <summary>
        /// To subscribe for notifications from the device
        /// </summary>
        /// <param name="characteristic">charcteristic where the notification has to be enabled</param>
        /// <param name="callback">callback function where the updation would get returned</param>
        /// <returns>subscription result status</returns>
        public async Task<bool> StartNotify(ICharacteristic characteristic, Action<string, string, byte[]> callback)
        {
            try
            {
                // Removed first, so a second start on the same characteristic leaves one handler;
                // a new callback replaces the old one, and a null callback keeps it.
                characteristic.ValueUpdated -= CharacValueUpdated;
                characteristic.ValueUpdated += CharacValueUpdated;
                await characteristic.StartUpdatesAsync();
                if (null != callback)
                {
                    _notificationDictionary[characteristic.Id] = callback;
                }
                _logger.Log(LogTag, "Subcsribed for updates");
            }
            catch (ArgumentNullException ane)
            {
                throw new BluetoothLeException("ArgumentNullException occured in StartNotify() ", ane);
            }
            catch (ArgumentException ae)
            {
                throw new BluetoothLeException("ArgumentException occured in StartNotify() ", ae);
            }
            catch (InvalidOperationException ioe)
            {
                throw new BluetoothLeException("InvalidOperationException occured in StartNotify() ", ioe);
            }
            catch (Exception e)
            {
                throw new BluetoothLeException("Exception occured in StartNotify() ", e);
            }
            return true;
        }

        /// <summary>
        /// Unsubscribes from the notify
        /// </summary>
        /// <param name="characteristic">characteristic from where the notification has to be disbabled</param>
        public void StopNotify(ICharacteristic characteristic)
        {
            try
            {
                if (null != characteristic)
                {
                    characteristic.ValueUpdated -= CharacValueUpdated;
                    characteristic.StopUpdatesAsync();
                    _notificationDictionary.TryRemove(characteristic.Id, out _);
                    _logger.Log(LogTag, "Unsubcsribed for updates : " + characteristic.Id);
                }
            }
            catch (ArgumentNullException ane)
            {
                throw new BluetoothLeException("ArgumentNullException occured in StopNotify() ", ane);
            }
            catch (Exception e)
            {
                throw new BluetoothLeException("Exception occured in StopNotify() ", e);
            }
        }

        /// <summary>
        /// This fucntion would invoked to register for connection events
        /// </summary>
        /// <param name="callback">callback function where the events would be notified</param>
        public void RegisterConnectionState(Action<IDevice, EnumBleConnectionState> callback)
        {
            _connectionChangeCallback = callback;

            _bluetoothLe.StateChanged += BluetoothLeStateChanged;

            if (GetBleState())
            {
                _adapter.DeviceConnected += DeviceConnect;
                _adapter.DeviceDisconnected += DeviceDisconnect;
                _adapter.DeviceConnectionLost += DeviceConnectionLoss;
            }
        }

        /// <summary>
        /// This funtion would be invoked to unregister for the connection events
        /// </summary>
        public void UnRegisterConnectionState()
        {
            _connectionChangeCallback = null;
            _bluetoothLe.StateChanged -= BluetoothLeStateChanged;
            _adapter.DeviceConnected -= DeviceConnect;
            _adapter.DeviceDisconnected -= DeviceDisconnect;
            _adapter.DeviceConnectionLost -= DeviceConnectionLoss;
        }

        /// <summary>
        /// Get all the devices which are already connected
        /// </summary>
        /// <returns>the list of connected devices</returns>
        public IList<IDevice> GetConnectedDevices()
        {
            return _adapter.ConnectedDevices;
        }

        #endregion IBleAdapter interface funtions

        #region private functions

        /// <summary>
        /// Returns the list of connected or paired HiLight devices on iOS
        /// </summary>
        /// <param name="guids">guid of the HiLight's service</param>
        /// <returns>returns list of all HiLight devices that are connected or paired</returns>

        private async Task<IList<IDevice>> GetDevicesIos(Guid[] guids)
        {
            try
            {
                Guid[] guid = { Guid.Parse(HiInformation.TaltalinHiServiceV5), Guid.Parse(HiInformation.TaltalinHiServiceV6) };
                return _adapter.GetSystemConnectedOrPairedDevices(guid);
            }
            catch (ArgumentNullException ane)
            {
                throw new BluetoothLeException("ArgumentNullException occured in GetDevicesIos() ", ane);
            }
            catch (FormatException fe)
            {
                throw new BluetoothLeException("FormatException occured in GetDevicesIos() ", fe);
            }
        }

        /// <summary>
        /// Returns the list of discovered HiLight devices on Android
        /// </summary>
        /// <param name="guids">guid of the HiLight's service</param>
        /// <returns>returns list of all HiLight devices that are discovered during the scan</returns>
        private async Task<IList<IDevice>> GetDevicesAndroid(Guid[] guids)
        {
            try
            {
                IList<IDevice> devices = new List<IDevice>();
                // The scan stops after HiScanDuration milliseconds. The await returns once
                // scanning ends, and the list holds whatever the handler has added by then.
                _adapter.ScanTimeout = HiScanDuration;
                EventHandler scanTimeoutElapsed = (object sender, EventArgs e) =>
                {
                    _adapter.StopScanningForDevicesAsync();
                };
                _adapter.ScanTimeoutElapsed += scanTimeoutElapsed;

                EventHandler<DeviceEventArgs> deviceDiscovered = (object sender, DeviceEventArgs e) => {
                    if (IsValidHi(e.Device))
                    {
                        devices.Add(e.Device);
                    }
                    _logger.Log(LogTag, "Discovered: " + e.Device.Name);
                };
                _adapter.DeviceDiscovered += deviceDiscovered;
                // Passing null service UUIDs scans for every advertiser, and IsValidHi does the
                // filtering. The handlers end with this scan, so later scans do not fill this list.
                await _adapter.StartScanningForDevicesAsync(serviceUuids: null);
                _adapter.ScanTimeoutElapsed -= scanTimeoutElapsed;
                _adapter.DeviceDiscovered -= deviceDiscovered;
                return devices;
            }
            catch (NotSupportedException nse)
            {
                throw new BluetoothLeException("NotSupportedException occured in GetDevicesAndroid() ", nse);
            }
        }

        /// <summary>
        /// Returns all the discovered devices
        /// </summary>
        /// <returns>returns list of all devices that are discovered during the scan</returns>
        private async Task<IList<IDevice>> GetAllDevicesAndroid()
        {
            try
            {
                IList<IDevice> devices = new List<IDevice>();
                _adapter.ScanTimeout = HiScanDuration;
                EventHandler scanTimeoutElapsed = (object sender, EventArgs e) =>
                {
                    _adapter.StopScanningForDevicesAsync();
                };
                _adapter.ScanTimeoutElapsed += scanTimeoutElapsed;

                EventHandler<DeviceEventArgs> deviceDiscovered = (object sender, DeviceEventArgs e) => {
                    devices.Add(e.Device);
                    _logger.Log(LogTag, "Discovered: " + e.Device.Name);
                };
                _adapter.DeviceDiscovered += deviceDiscovered;
                // The handlers end with this scan, so later scans do not fill this list.
                await _adapter.StartScanningForDevicesAsync(serviceUuids: null);
                _adapter.ScanTimeoutElapsed -= scanTimeoutElapsed;
                _adapter.DeviceDiscovered -= deviceDiscovered;
                return devices;
            }
            catch (NotSupportedException nse)
            {
                throw new BluetoothLeException("NotSupportedException occured in GetAllDevicesAndroid() ", nse);
            }
        }

        /// <summary>
        /// Identifies the HiLight by parsing its manufacturing specific data
        /// </summary>
        /// <param name="bleDevice">the device to be identified</param>
        /// <returns>returns whether the device is a HiLight or not </returns>
        private bool IsValidHi(IDevice bleDevice)
        {
            // The lock keeps checks serialized when discovery events arrive on more than one
            // thread. The results are kept in locals, so each call starts from false.
            lock (_lockObject)
            {
                bool resultManufacturerSpecificData = false;
                bool resultUuidsIncomplete128Bit = false;

                // The two flags are checked after every record, so the manufacturer record and the
                // 128-bit UUID record may come in either order. A device passes only if both
                // match. A device with neither record returns false.
                foreach (AdvertisementRecord advertisementRecord in bleDevice.AdvertisementRecords)
                {
                    if (advertisementRecord.Type.ToString().Equals("ManufacturerSpecificData"))
                    {
                        resultManufacturerSpecificData = FilterTaltalinHi(advertisementRecord.Data);

                        // When getting the manufacturer specific data - if the device is not a hi, then no need to check for UUIDsIncompete128Bit. So return false.
                        if (!resultManufacturerSpecificData)
                            return false;
                    }

                    if (advertisementRecord.Type.ToString().Equals("UuidsIncomplete128Bit"))
                    {
                        resultUuidsIncomplete128Bit = FilterNonCrossHi(advertisementRecord.Data);
                    }

                    // if result from both the operations are success then return true,otherwise finish processing of GetManufacturerSpecificData flag.
                    if (resultManufacturerSpecificData && resultUuidsIncomplete128Bit)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This function would be invoked when the devices are no more cross enabled
        /// </summary>
        /// <param name="uuidsIncomplete128BitRecord">  device data </param>
        /// <returns>Returns the true if the devices are not cross enabled, else returns false.</returns>
        private bool FilterNonCrossHi(byte[] uuidsIncomplete128BitRecord)
        {
            // Each byte is written as two lowercase hex digits in record order, so only a 16-byte
            // record can match the 32-character string below. The byte order is not reversed, so a
            // match needs the record to hold the bytes in the same order as the string.
            StringBuilder builder = new StringBuilder(uuidsIncomplete128BitRecord.Length * 2);

            foreach (byte b in uuidsIncomplete128BitRecord)
            {
                builder.AppendFormat("{0:x2}", b);
            }
            // The dashes are removed and the string lowercased so it has the same form as the hex
            // string built above.
            return "7D74F4BD-C74A-4431-862C-CCE884371592".Replace("-", "").ToLower().Equals(builder.ToString());
        }

        /// <summary>
        /// Identifies the HiLight with its manufacturing specific data
        /// </summary>
        /// <param name="advertismentData">the provided device advertisement data</param>
        /// <returns>returns whether the device is a HiLight or not</returns>
        private bool FilterTaltalinHi(byte[] advertismentData)
        {
            try
            {
                // Turns the company identifier's hex text into bytes, two characters per byte.
                // "0295" becomes { 0x02, 0x95 }. An odd-length identifier would throw an
                // ArgumentOutOfRangeException from Substring.
                byte[] companyIdReqiredArray = Enumerable.Range(0, TaltalinCompanyIdentifier.Length)
                                                         .Where(x => x % 2 == 0)
                                                         .Select(x => Convert.ToByte(TaltalinCompanyIdentifier.Substring(x, 2), 16)).ToArray();

                // Manufacturer specific data starts with the 16-bit company identifier in
                // little-endian order, as the Bluetooth standard lays it out. So the two bytes are
                // swapped: { 0x02, 0x95 } becomes { 0x95, 0x02 }. Only the first two advertisement
                // bytes are compared, and a record shorter than two bytes throws an
                // IndexOutOfRangeException, which none of the catch blocks below wrap.
                byte temp = companyIdReqiredArray[0];
                companyIdReqiredArray[0] = companyIdReqiredArray[1];
                companyIdReqiredArray[1] = temp;

                for (int i = 0; i < companyIdReqiredArray.Length; i++)
                {
                    if (!advertismentData[i].Equals(companyIdReqiredArray[i]))
                    {
                        return false;
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                throw new BluetoothLeException("ArgumentNullException occured in FilterTaltalinHi() ", ane);
            }
            catch (ArgumentOutOfRangeException arge)
            {
                throw new BluetoothLeException("ArgumentOutOfRangeException occured in FilterTaltalinHi() ", arge);
            }
            catch (FormatException fe)
            {
                throw new BluetoothLeException("FormatException occured in FilterTaltalinHi() ", fe);
            }
            catch (OverflowException oe)
            {
                throw new BluetoothLeException("OverflowException occured in FilterTaltalinHi() ", oe);
            }
            return true;
        }

        /// <summary>
        /// This function would be invoked to notify about the change in the bluetooth state
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="args">args instance</param>
        private void BluetoothLeStateChanged(object sender, BluetoothStateChangedArgs args)
        {
            _logger.Log(LogTag, "BluetoothLeStateChanged event fired");

            // States other than On and Off, such as the turning ones, are logged but not passed
            // on. The device argument is null for adapter-level events.
            if (BluetoothState.On == args.NewState)
            {
                // A registration made while Bluetooth was off subscribes the device events now;
                // removing them first keeps one subscription each.
                _adapter.DeviceConnected -= DeviceConnect;
                _adapter.DeviceConnected += DeviceConnect;
                _adapter.DeviceDisconnected -= DeviceDisconnect;
                _adapter.DeviceDisconnected += DeviceDisconnect;
                _adapter.DeviceConnectionLost -= DeviceConnectionLoss;
                _adapter.DeviceConnectionLost += DeviceConnectionLoss;
                _connectionChangeCallback?.Invoke(null, EnumBleConnectionState.BluetoothTurnedOn);
            }
            else if (BluetoothState.Off == args.NewState)
            {
                _connectionChangeCallback?.Invoke(null, EnumBleConnectionState.BluetoothTurnedOff);
            }
        }

        /// <summary>
        /// This fucntion would be invoked to notify about the connection status to the BluetoothLE devices
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="args">args instance</param>
        private void DeviceConnect(object sender, DeviceEventArgs args)
        {
            _logger.File(LogTag, "DeviceConnected event fired");
            _connectionChangeCallback?.Invoke(args.Device, EnumBleConnectionState.RfModeConnected);
        }

        /// <summary>
        /// This fucntion would be invoked to notify about the disconnection status to the BluetoothLE devices
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="args">args instance</param>

        private void DeviceDisconnect(object sender, DeviceEventArgs args)
        {
            _logger.File(LogTag, "DeviceDisconnected event fired");

            _connectionChangeCallback?.Invoke(args.Device, EnumBleConnectionState.RfModeDisconnected);
        }

        /// <summary>
        /// This function would be invoked if the device is lost when the device is connected
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="args">args instance</param>
        private void DeviceConnectionLoss(object sender, DeviceErrorEventArgs args)
        {
            _logger.Log(LogTag, "DeviceConnectionLost event fired");
            _connectionChangeCallback?.Invoke(args.Device, EnumBleConnectionState.RfModeDisconnected);
        }

        /// <summary>
        /// This function would be invoked to retrieve the updated data from the device
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="args">args instance</param>
        private void CharacValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                _logger.Log(LogTag, "Characteristic value updated");
                ICharacteristic characteristic = args.Characteristic;
                string charId = args.Characteristic.Id.ToString();
                charId = charId.ToUpper();
                Guid guid = new Guid(charId);
                Action<string, string, byte[]> callback;

                // A missing key leaves the callback null, so the update is skipped.
                _notificationDictionary.TryGetValue(guid, out callback);
                if (null != callback)
                {
                    callback.Invoke(characteristic.Id.ToString(), args.Characteristic.Service.Device.Id.ToString(), characteristic.Value);
                }
            }
            catch (ArgumentNullException ane)
            {
                _logger.File(LogTag, "ArgumentNullException occured in CharacValueUpdated() " + ane);
            }
            catch (FormatException eFe)
            {
                _logger.File(LogTag, "FormatException occured in CharacValueUpdated() " + eFe);
            }
            catch (OverflowException eOe)
            {
                _logger.File(LogTag, "OverflowException occured in CharacValueUpdated() " + eOe);
            }
        }

        #endregion private functions
    }
}
