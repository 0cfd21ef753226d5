// Stand-in for Plugin.BLE's Android implementation (BleImplementation, Adapter, Device, Service, Characteristic),
// working over the simulated radio and simulated hearing instruments of Plugin.BLE.Simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Simulation;

namespace Plugin.BLE.Android
{
    /// <summary>
    /// The Bluetooth LE instance behind CrossBluetoothLE.Current; its state is the radio state.
    /// </summary>
    public class BleImplementation : IBluetoothLE
    {
        internal BleImplementation()
        {
            SimAdapter = new Adapter();
        }

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        /// <summary>
        /// Starts On without looking at any system adapter, whereas the library reads its state
        /// from the Android Bluetooth adapter.
        /// </summary>
        public BluetoothState State { get; internal set; } = BluetoothState.On;

        public IAdapter Adapter => SimAdapter;

        internal Adapter SimAdapter { get; }

        internal void RaiseStateChanged(BluetoothState oldState, BluetoothState newState)
        {
            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(oldState, newState));
        }

        internal void Reset()
        {
            StateChanged = null;
            State = BluetoothState.On;
            SimAdapter.Reset();
        }
    }

    /// <summary>
    /// Scans the instruments in range, connects and disconnects them and lists the bonded ones.
    /// </summary>
    public class Adapter : IAdapter
    {
        private const int PollMilliseconds = 50;
        private readonly Dictionary<Guid, Device> _connected = new Dictionary<Guid, Device>();
        private CancellationTokenSource _scan;

        internal Adapter()
        {
        }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public int ScanTimeout { get; set; } = 10000;

        public IList<IDevice> ConnectedDevices
        {
            get
            {
                lock (SimulatedRadio.Sync)
                {
                    return _connected.Values.Cast<IDevice>().ToList();
                }
            }
        }

        /// <summary>
        /// Reports each instrument in range once per scan; ends after ScanTimeout (then raises
        /// ScanTimeoutElapsed) or normally when stopped. Returns at once if a scan is running.
        /// The service filter is ignored, as on Android.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            CancellationTokenSource scan;
            lock (SimulatedRadio.Sync)
            {
                if (_scan != null || !SimulatedRadio.IsOn)
                {
                    return;
                }
                scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                _scan = scan;
            }

            var found = new HashSet<Guid>();
            var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
            bool timedOut = false;
            try
            {
                while (!scan.IsCancellationRequested)
                {
                    foreach (var instrument in SimulatedRadio.InstrumentsInRange())
                    {
                        if (found.Add(instrument.Id))
                        {
                            var device = new Device(instrument, instrument.Rssi, instrument.AdvertisementRecords.ToList());
                            if (deviceFilter == null || deviceFilter(device))
                            {
                                await SimulatedRadio.Post(() => DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device }));
                            }
                        }
                    }
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        timedOut = true;
                        break;
                    }
                    await Task.Delay(Math.Min(PollMilliseconds, (int)Math.Ceiling(left.TotalMilliseconds)), scan.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (SimulatedRadio.Sync)
                {
                    if (_scan == scan)
                    {
                        _scan = null;
                    }
                }
            }
            if (timedOut)
            {
                await SimulatedRadio.Post(() => ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty));
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            StopScan();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens a GATT link once the instrument is reachable and completes after DeviceConnected.
        /// A direct connect gives up after SimulatedRadio.DirectConnectTimeout; an auto connect waits
        /// until the token is cancelled (TaskCanceledException).
        /// </summary>
        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            var simDevice = (Device)device;
            if (simDevice.State == DeviceState.Connected)
            {
                return;
            }
            if (!SimulatedRadio.IsOn)
            {
                throw new DeviceConnectionException(device.Id, device.Name, "Bluetooth is off.");
            }

            var giveUp = DateTime.UtcNow + SimulatedRadio.DirectConnectTimeout;
            simDevice.SetConnecting(true);
            try
            {
                while (!SimulatedRadio.IsReachable(simDevice.Instrument))
                {
                    if (!connectParameters.AutoConnect && DateTime.UtcNow >= giveUp)
                    {
                        throw new DeviceConnectionException(device.Id, device.Name, "GATT error: the device did not answer.");
                    }
                    await Task.Delay(PollMilliseconds, cancellationToken);
                }
                simDevice.OpenLink();
            }
            finally
            {
                simDevice.SetConnecting(false);
            }
            await SimulatedRadio.Post(() => DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = simDevice }));
        }

        /// <summary>
        /// Closes the link of the connected device with this Id and completes after DeviceDisconnected;
        /// completes at once when no such device is connected.
        /// </summary>
        public async Task DisconnectDeviceAsync(IDevice device)
        {
            Device connected;
            lock (SimulatedRadio.Sync)
            {
                if (!_connected.TryGetValue(device.Id, out connected))
                {
                    return;
                }
            }
            connected.DropLink();
            await SimulatedRadio.Post(() => DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = connected }));
        }

        /// <summary>
        /// New device objects for the bonded instruments and those with a link; none while Bluetooth is off.
        /// </summary>
        public List<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            if (!SimulatedRadio.IsOn)
            {
                return new List<IDevice>();
            }
            return SimulatedRadio.Instruments()
                .Where(i => i.NativeDevice.BondState == global::Android.Bluetooth.Bond.Bonded || i.IsLinked)
                .Select(i => (IDevice)new Device(i, 0, new List<AdvertisementRecord>()))
                .ToList();
        }

        internal void SetConnected(Device device)
        {
            _connected[device.Id] = device;
        }

        internal void RemoveConnected(Device device)
        {
            Device current;
            if (_connected.TryGetValue(device.Id, out current) && ReferenceEquals(current, device))
            {
                _connected.Remove(device.Id);
            }
        }

        internal void RaiseConnectionLost(Device device)
        {
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "Connection lost." });
        }

        internal void StopScan()
        {
            CancellationTokenSource scan;
            lock (SimulatedRadio.Sync)
            {
                scan = _scan;
            }
            scan?.Cancel();
        }

        internal void Reset()
        {
            StopScan();
            lock (SimulatedRadio.Sync)
            {
                _connected.Clear();
            }
            DeviceDiscovered = null;
            DeviceConnected = null;
            DeviceDisconnected = null;
            DeviceConnectionLost = null;
            ScanTimeoutElapsed = null;
            ScanTimeout = 10000;
        }
    }

    /// <summary>
    /// A device object for one simulated instrument; several objects may stand for the same instrument.
    /// NativeDevice is the instrument's Android BluetoothDevice.
    /// </summary>
    public class Device : IDevice
    {
        private readonly List<Service> _services = new List<Service>();
        private bool _gattOpen;
        private bool _connecting;

        internal Device(SimulatedHearingInstrument instrument, int rssi, IList<AdvertisementRecord> advertisementRecords)
        {
            Instrument = instrument;
            Rssi = rssi;
            AdvertisementRecords = advertisementRecords;
        }

        public Guid Id => Instrument.Id;

        public string Name => Instrument.Name;

        public int Rssi { get; }

        public object NativeDevice => Instrument.NativeDevice;

        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        /// <summary>
        /// Connected while this object holds an open GATT; Limited when only another object links the instrument.
        /// </summary>
        public DeviceState State
        {
            get
            {
                lock (SimulatedRadio.Sync)
                {
                    if (_gattOpen)
                    {
                        return DeviceState.Connected;
                    }
                    if (_connecting)
                    {
                        return DeviceState.Connecting;
                    }
                    return Instrument.IsLinked ? DeviceState.Limited : DeviceState.Disconnected;
                }
            }
        }

        internal SimulatedHearingInstrument Instrument { get; }

        internal bool IsGattOpen
        {
            get
            {
                lock (SimulatedRadio.Sync)
                {
                    return _gattOpen;
                }
            }
        }

        /// <summary>
        /// The service with this id, or null when the device is not connected or has no such service.
        /// </summary>
        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            lock (SimulatedRadio.Sync)
            {
                if (!_gattOpen || !Instrument.HasService(id))
                {
                    return Task.FromResult<IService>(null);
                }
                var service = _services.FirstOrDefault(s => s.Id == id);
                if (service == null)
                {
                    service = new Service(this, id);
                    _services.Add(service);
                }
                return Task.FromResult<IService>(service);
            }
        }

        /// <summary>
        /// Closes the GATT of this object and forgets its services and characteristics; raises no event.
        /// </summary>
        public void CloseGatt()
        {
            DropLink();
            lock (SimulatedRadio.Sync)
            {
                _services.Clear();
            }
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && ((Device)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        internal void SetConnecting(bool connecting)
        {
            lock (SimulatedRadio.Sync)
            {
                _connecting = connecting;
            }
        }

        internal void OpenLink()
        {
            lock (SimulatedRadio.Sync)
            {
                _gattOpen = true;
                Instrument.Links.Add(this);
                SimulatedRadio.Ble.SimAdapter.SetConnected(this);
            }
        }

        /// <summary>
        /// Ends the link: not connected any more, notifications off; the service objects are kept.
        /// </summary>
        internal void DropLink()
        {
            lock (SimulatedRadio.Sync)
            {
                _gattOpen = false;
                Instrument.Links.Remove(this);
                SimulatedRadio.Ble.SimAdapter.RemoveConnected(this);
                foreach (var characteristic in _services.SelectMany(s => s.Characteristics))
                {
                    characteristic.Notifying = false;
                }
            }
        }

        /// <summary>
        /// Passes a notification to this object's characteristics that have updates started.
        /// </summary>
        internal void Deliver(Guid serviceId, Guid characteristicId, byte[] value)
        {
            List<Characteristic> targets;
            lock (SimulatedRadio.Sync)
            {
                targets = _services.Where(s => s.Id == serviceId).SelectMany(s => s.Characteristics)
                    .Where(c => c.Id == characteristicId && c.Notifying).ToList();
            }
            foreach (var characteristic in targets)
            {
                characteristic.Update(value);
            }
        }
    }

    public class Service : IService
    {
        private readonly List<Characteristic> _characteristics = new List<Characteristic>();

        internal Service(Device owner, Guid id)
        {
            Owner = owner;
            Id = id;
        }

        public Guid Id { get; }

        public IDevice Device => Owner;

        internal Device Owner { get; }

        internal IEnumerable<Characteristic> Characteristics => _characteristics;

        /// <summary>
        /// The characteristic with this id, or null when the service has none.
        /// </summary>
        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            lock (SimulatedRadio.Sync)
            {
                if (!Owner.Instrument.Has(Id, id, null))
                {
                    return Task.FromResult<ICharacteristic>(null);
                }
                var characteristic = _characteristics.FirstOrDefault(c => c.Id == id);
                if (characteristic == null)
                {
                    characteristic = new Characteristic(this, id);
                    _characteristics.Add(characteristic);
                }
                return Task.FromResult<ICharacteristic>(characteristic);
            }
        }
    }

    /// <summary>
    /// Reads, writes and notifications go to the instrument behind the owning device.
    /// </summary>
    public class Characteristic : ICharacteristic
    {
        private readonly Service _service;

        internal Characteristic(Service service, Guid id)
        {
            _service = service;
            Id = id;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Guid Id { get; }

        public byte[] Value { get; private set; }

        public string StringValue => Value == null ? string.Empty : Encoding.UTF8.GetString(Value);

        public IService Service => _service;

        internal bool Notifying { get; set; }

        private SimulatedHearingInstrument Instrument => _service.Owner.Instrument;

        /// <summary>
        /// The token is not used here or in WriteAsync, and the value comes back at once from the
        /// simulated instrument, whereas the library waits for the device's read callback.
        /// </summary>
        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            if (!Instrument.Has(_service.Id, Id, 'R'))
            {
                throw new InvalidOperationException("Characteristic does not support read.");
            }
            if (!_service.Owner.IsGattOpen)
            {
                throw new CharacteristicReadException("Device is not connected.");
            }
            Value = Instrument.Read(_service.Id, Id);
            return Task.FromResult(Value);
        }

        /// <summary>
        /// True when the instrument took the bytes; false when the device is not connected.
        /// </summary>
        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (!Instrument.Has(_service.Id, Id, 'W'))
            {
                throw new InvalidOperationException("Characteristic does not support write.");
            }
            if (!_service.Owner.IsGattOpen)
            {
                return Task.FromResult(false);
            }
            Instrument.Write(_service.Id, Id, (byte[])data.Clone());
            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync()
        {
            if (!Instrument.Has(_service.Id, Id, 'N'))
            {
                throw new InvalidOperationException("Characteristic does not support notify.");
            }
            if (!_service.Owner.IsGattOpen)
            {
                throw new InvalidOperationException("Device is not connected.");
            }
            // Only a flag that Device.Deliver checks is set, and no descriptor is written, whereas
            // the library also writes the client characteristic configuration descriptor to turn
            // notifications on at the device.
            lock (SimulatedRadio.Sync)
            {
                Notifying = true;
            }
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            if (!Instrument.Has(_service.Id, Id, 'N'))
            {
                throw new InvalidOperationException("Characteristic does not support notify.");
            }
            lock (SimulatedRadio.Sync)
            {
                Notifying = false;
            }
            return Task.CompletedTask;
        }

        internal void Update(byte[] value)
        {
            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
