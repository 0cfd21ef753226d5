// Host control of the Plugin.BLE stand-in (no counterpart in Plugin.BLE): the simulated radio and the
// simulated hearing instruments that the stand-in Adapter, Device and Characteristic work on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Android;

namespace Plugin.BLE.Simulation
{
    /// <summary>
    /// The simulated radio: Bluetooth on/off, the instruments in the air and link loss. Events and
    /// notifications are raised one after another on a background queue, like the GATT callback thread.
    /// </summary>
    public static class SimulatedRadio
    {
        internal static readonly object Sync = new object();
        internal static readonly BleImplementation Ble = new BleImplementation();
        private static readonly List<SimulatedHearingInstrument> _instruments = new List<SimulatedHearingInstrument>();
        private static Task _queue = Task.CompletedTask;

        /// <summary>How long a direct (not auto) connect to an unreachable instrument waits before it fails.</summary>
        public static TimeSpan DirectConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// First frame byte of config-file and Fb4H frame requests (the RF operation mode classifier);
        /// null accepts any classifier and tells the requests apart by command id 8 and 9 only.
        /// </summary>
        public static byte? FrameRequestClassifier { get; set; }

        internal static bool IsOn => Ble.State == BluetoothState.On;

        /// <summary>
        /// Removes all instruments and links, drops every event subscriber, stops the scan and turns
        /// Bluetooth on. Call it before the app is built.
        /// </summary>
        public static void Reset()
        {
            List<SimulatedHearingInstrument> instruments;
            lock (Sync)
            {
                instruments = _instruments.ToList();
                _instruments.Clear();
            }
            foreach (var device in instruments.SelectMany(i => i.LinksSnapshot()))
            {
                device.CloseGatt();
            }
            Ble.Reset();
            DirectConnectTimeout = TimeSpan.FromSeconds(30);
            FrameRequestClassifier = null;
        }

        public static void AddInstrument(SimulatedHearingInstrument instrument)
        {
            lock (Sync)
            {
                _instruments.Add(instrument);
            }
        }

        /// <summary>
        /// Turns Bluetooth on or off and raises StateChanged; turning it off stops the scan and loses every link.
        /// </summary>
        public static void SetBluetooth(bool on)
        {
            var oldState = Ble.State;
            var newState = on ? BluetoothState.On : BluetoothState.Off;
            if (oldState == newState)
            {
                return;
            }
            Ble.State = newState;
            if (!on)
            {
                Ble.SimAdapter.StopScan();
                foreach (var instrument in Instruments())
                {
                    LoseConnection(instrument);
                }
            }
            Post(() => Ble.RaiseStateChanged(oldState, newState));
        }

        /// <summary>
        /// Drops every link to the instrument without a request; raises DeviceConnectionLost per link.
        /// </summary>
        public static void LoseConnection(SimulatedHearingInstrument instrument)
        {
            foreach (var device in instrument.LinksSnapshot())
            {
                device.DropLink();
                Post(() => Ble.SimAdapter.RaiseConnectionLost(device));
            }
        }

        /// <summary>
        /// Completes when the events and notifications queued so far have been raised.
        /// </summary>
        public static Task WhenIdle()
        {
            lock (Sync)
            {
                return _queue;
            }
        }

        internal static List<SimulatedHearingInstrument> Instruments()
        {
            lock (Sync)
            {
                return _instruments.ToList();
            }
        }

        internal static List<SimulatedHearingInstrument> InstrumentsInRange()
        {
            return IsOn ? Instruments().Where(i => i.InRange).ToList() : new List<SimulatedHearingInstrument>();
        }

        internal static bool IsReachable(SimulatedHearingInstrument instrument)
        {
            lock (Sync)
            {
                return IsOn && instrument.InRange && _instruments.Contains(instrument);
            }
        }

        /// <summary>
        /// Queues an event; the task completes after it was raised, without running the awaiting code on the queue.
        /// </summary>
        internal static Task Post(Action raise)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Sync)
            {
                _queue = _queue.ContinueWith(_ =>
                {
                    try
                    {
                        raise();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Simulated radio: an event handler threw " + e);
                    }
                    done.SetResult(true);
                }, TaskScheduler.Default);
            }
            return done.Task;
        }
    }

    /// <summary>
    /// A simulated hearing instrument: its GATT values are its state. Reads answer from that state,
    /// every write is recorded, frame requests are answered by a notification, and state changes
    /// (OBLE volume write, battery, SetCharacteristic) notify the subscribed characteristics.
    /// </summary>
    public class SimulatedHearingInstrument
    {
        private const string HiServiceV5 = "8B82AA05-0F0C-40BB-B422-3770FA72A864";
        private const string HiServiceV6 = "8B82AA06-0F0C-40BB-B422-3770FA72A864";
        private const string BatteryService = "0000180F-0000-1000-8000-00805F9B34FB";
        private const string BatteryLevel = "00002A19-0000-1000-8000-00805F9B34FB";
        private const int FrameSize = 19;
        private static readonly Guid AdvancedControlCommand = Guid.Parse("8B82C0DE-0F0C-40BB-B422-3770FA72A864");
        private static readonly Guid ObleVolume = Guid.Parse("8B820C6D-0F0C-40BB-B422-3770FA72A864");
        private static readonly Guid ConfigFileCharacteristic = Guid.Parse("C8F76C20-21B2-45B8-87F8-BD49A13EFF49");
        private static readonly Guid Fb4HCharacteristic = Guid.Parse("C8F73C59-21B2-45B8-87F8-BD49A13EFF49");

        private readonly List<GattValue> _gatt = new List<GattValue>();
        private readonly List<(string CharacteristicUuid, byte[] Data)> _writtenFrames = new List<(string CharacteristicUuid, byte[] Data)>();
        private volatile bool _inRange = true;

        /// <param name="macAddress">like "AA:BB:CC:DD:EE:01"</param>
        /// <param name="earSide">0 = left, else right</param>
        /// <param name="partnerId">"" when there is no partner</param>
        /// <param name="firmwareRevision">"6.x"/"7.x" and up expose the V6 service, older ones the V5 service</param>
        /// <param name="streamingVolume">OBLE volume bytes {level, mute state}; default {0, 1}</param>
        public SimulatedHearingInstrument(string name, string macAddress, byte earSide, string hiId, string partnerId,
            string firmwareRevision = "6.1.0", byte batteryLevel = 100, byte[] streamingVolume = null)
        {
            Name = name;
            MacAddress = macAddress;
            Id = Guid.Parse("00000000-0000-0000-0000-" + macAddress.Replace(":", string.Empty));
            NativeDevice = new global::Android.Bluetooth.BluetoothDevice(macAddress, name);
            AdvertisementRecords = new List<AdvertisementRecord>
            {
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 0x95, 0x02 }),
                new AdvertisementRecord(AdvertisementRecordType.UuidsIncomplete128Bit, Guid.Parse("7D74F4BD-C74A-4431-862C-CCE884371592").ToByteArray(true)),
                new AdvertisementRecord(AdvertisementRecordType.CompleteLocalName, Encoding.UTF8.GetBytes(name ?? string.Empty))
            };

            int major;
            string hiService = int.TryParse(firmwareRevision.Split('.')[0], out major) && major >= 6 ? HiServiceV6 : HiServiceV5;
            Add("0000180A-0000-1000-8000-00805F9B34FB", "00002A26-0000-1000-8000-00805F9B34FB", "R", Encoding.UTF8.GetBytes(firmwareRevision));
            Add(BatteryService, BatteryLevel, "RN", new[] { batteryLevel });
            Add(hiService, "8B8246C8-0F0C-40BB-B422-3770FA72A864", "R", new[] { earSide });
            Add(hiService, "8B82F55D-0F0C-40BB-B422-3770FA72A864", "R", Encoding.UTF8.GetBytes(hiId ?? string.Empty));
            Add(hiService, "8B820369-0F0C-40BB-B422-3770FA72A864", "R", Encoding.UTF8.GetBytes(partnerId ?? string.Empty));
            Add(hiService, ObleVolume.ToString(), "RWN", streamingVolume ?? new byte[] { 0, 1 });
            Add(hiService, AdvancedControlCommand.ToString(), "W", new byte[0]);
            Add(hiService, ConfigFileCharacteristic.ToString(), "N", new byte[0]);
            Add(hiService, Fb4HCharacteristic.ToString(), "N", new byte[0]);
            Add("0A23AE62-C4C2-43D1-87B1-E8C83839A063", "6EFAB52E-3002-4764-9430-016CEF4DFC87", "W", new byte[0]);
        }

        public string Name { get; }

        public string MacAddress { get; }

        /// <summary>The Guid whose last 6 bytes are the MAC address, as Android device ids are.</summary>
        public Guid Id { get; }

        /// <summary>The Android device; its bond state decides the system-paired list.</summary>
        public global::Android.Bluetooth.BluetoothDevice NativeDevice { get; }

        public int Rssi { get; set; } = -60;

        /// <summary>The records a scan reports; the host may change them.</summary>
        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        /// <summary>Whether the instrument can be scanned and connected; false loses its links.</summary>
        public bool InRange
        {
            get { return _inRange; }
            set
            {
                _inRange = value;
                if (!value)
                {
                    SimulatedRadio.LoseConnection(this);
                }
            }
        }

        /// <summary>Raw config-file bytes (75) sent in frames of 19 bytes on request.</summary>
        public byte[] ConfigFile { get; set; }

        /// <summary>Raw Fb4H bytes (93) sent in frames of 19 bytes on request.</summary>
        public byte[] Fb4H { get; set; }

        /// <summary>Every write so far: upper-case characteristic UUID and the bytes.</summary>
        public IList<(string CharacteristicUuid, byte[] Data)> WrittenFrames
        {
            get
            {
                lock (SimulatedRadio.Sync)
                {
                    return _writtenFrames.ToList();
                }
            }
        }

        internal bool IsLinked
        {
            get
            {
                lock (SimulatedRadio.Sync)
                {
                    return Links.Count > 0;
                }
            }
        }

        internal List<Device> Links { get; } = new List<Device>();

        public void SetBattery(byte level)
        {
            SetCharacteristic(BatteryService, BatteryLevel, new[] { level });
        }

        /// <summary>
        /// Sets a characteristic value (adding a readable, writable, notifying one if absent) and notifies subscribers;
        /// properties (R, W, N), when given, replace the characteristic's, e.g. "R" makes writes to it fail.
        /// </summary>
        public void SetCharacteristic(string serviceUuid, string characteristicUuid, byte[] value, string properties = null)
        {
            var serviceId = Guid.Parse(serviceUuid);
            var characteristicId = Guid.Parse(characteristicUuid);
            lock (SimulatedRadio.Sync)
            {
                var gattValue = Find(serviceId, characteristicId);
                if (gattValue == null)
                {
                    gattValue = Add(serviceUuid, characteristicUuid, "RWN", null);
                }
                gattValue.Value = (byte[])value.Clone();
                gattValue.Properties = properties ?? gattValue.Properties;
            }
            Notify(serviceId, characteristicId, (byte[])value.Clone());
        }

        /// <summary>The current value of the characteristic, or null when the instrument has none.</summary>
        public byte[] GetValue(string characteristicUuid)
        {
            var characteristicId = Guid.Parse(characteristicUuid);
            lock (SimulatedRadio.Sync)
            {
                return (byte[])_gatt.FirstOrDefault(g => g.Characteristic == characteristicId)?.Value.Clone();
            }
        }

        internal List<Device> LinksSnapshot()
        {
            lock (SimulatedRadio.Sync)
            {
                return Links.ToList();
            }
        }

        internal bool HasService(Guid serviceId)
        {
            lock (SimulatedRadio.Sync)
            {
                return _gatt.Any(g => g.Service == serviceId);
            }
        }

        /// <summary>Whether the characteristic exists and, when a property (R, W, N) is given, has it.</summary>
        internal bool Has(Guid serviceId, Guid characteristicId, char? property)
        {
            lock (SimulatedRadio.Sync)
            {
                var gattValue = Find(serviceId, characteristicId);
                return gattValue != null && (property == null || gattValue.Properties.IndexOf(property.Value) >= 0);
            }
        }

        internal byte[] Read(Guid serviceId, Guid characteristicId)
        {
            lock (SimulatedRadio.Sync)
            {
                return (byte[])Find(serviceId, characteristicId).Value.Clone();
            }
        }

        /// <summary>
        /// Records the write and stores the value; an OBLE volume write notifies, and a config-file
        /// (command id 8) or Fb4H (command id 9) frame request is answered with [frame index, payload].
        /// </summary>
        internal void Write(Guid serviceId, Guid characteristicId, byte[] data)
        {
            lock (SimulatedRadio.Sync)
            {
                _writtenFrames.Add((characteristicId.ToString().ToUpperInvariant(), data));
                Find(serviceId, characteristicId).Value = data;
            }
            if (characteristicId == ObleVolume)
            {
                Notify(serviceId, characteristicId, data);
            }
            else if (characteristicId == AdvancedControlCommand && data.Length >= 5
                     && (SimulatedRadio.FrameRequestClassifier ?? data[0]) == data[0])
            {
                // Frame: classifier, trigger|ack|command id (id in the low 4 bits), sound indicator, values, frame index.
                int commandId = data[1] & 0x0F;
                if (commandId == 8)
                {
                    SendFrame(serviceId, ConfigFileCharacteristic, ConfigFile, data[4]);
                }
                else if (commandId == 9)
                {
                    SendFrame(serviceId, Fb4HCharacteristic, Fb4H, data[4]);
                }
            }
        }

        private void SendFrame(Guid serviceId, Guid characteristicId, byte[] file, byte frameIndex)
        {
            if (file == null)
            {
                return;
            }
            var frame = new[] { frameIndex }.Concat(file.Skip(frameIndex * FrameSize).Take(FrameSize)).ToArray();
            lock (SimulatedRadio.Sync)
            {
                Find(serviceId, characteristicId).Value = frame;
            }
            Notify(serviceId, characteristicId, frame);
        }

        private void Notify(Guid serviceId, Guid characteristicId, byte[] value)
        {
            SimulatedRadio.Post(() =>
            {
                foreach (var device in LinksSnapshot())
                {
                    device.Deliver(serviceId, characteristicId, value);
                }
            });
        }

        private GattValue Find(Guid serviceId, Guid characteristicId)
        {
            return _gatt.FirstOrDefault(g => g.Service == serviceId && g.Characteristic == characteristicId);
        }

        private GattValue Add(string serviceUuid, string characteristicUuid, string properties, byte[] value)
        {
            var gattValue = new GattValue
            {
                Service = Guid.Parse(serviceUuid),
                Characteristic = Guid.Parse(characteristicUuid),
                Properties = properties,
                Value = value
            };
            _gatt.Add(gattValue);
            return gattValue;
        }

        private class GattValue
        {
            public Guid Service;
            public Guid Characteristic;
            public string Properties;
            public byte[] Value;
        }
    }
}
