/*
 * Wraps Plugin.BLE devices, services and characteristics behind async calls for scanning,
 * connecting, GATT reads and writes, notifications and a single connection-state callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Scanning, connecting, GATT access and notifications over BLE.
    /// </summary>
    public interface IBleAdapter
    {
        Task<bool> ConnectWithTimeout(IDevice device, int timeOut, bool isAutoConnectable = false);

        bool GetBleState();

        bool IsDeviceConnected(IDevice device);

        Task<IList<IDevice>> GetDevices(Guid[] guids = null, int hiScanDuration = 0);

        List<IDevice> GetPairedDevicesAndroid();

        Task<bool> Connect(IDevice device, bool isAutoConnect = false);

        Task Disconnect(IDevice device);

        Task<IService> GetService(IDevice connectedDevice, string serviceUuid);

        /// <summary>
        /// ActiveProgramInfoManager treats a null result as a missing characteristic and skips that
        /// side.
        /// </summary>
        Task<ICharacteristic> GetCharacteristic(IService service, string characteristicUuid);

        /// <summary>
        /// The returned bytes go to IBleAnswerParser.Parse, which throws AnswerParserException for
        /// a null value.
        /// </summary>
        Task<byte[]> Read(ICharacteristic characteristic);

        Task<bool> Write(ICharacteristic characteristic, byte[] dataBytes);

        /// <summary>
        /// The callback receives (characteristic UUID in lower case, device id, value).
        /// </summary>
        Task<bool> StartNotify(ICharacteristic characteristic, Action<string, string, byte[]> callback);

        void StopNotify(ICharacteristic characteristic);

        void RegisterConnectionState(Action<IDevice, EnumBleConnectionState> callback);

        void UnRegisterConnectionState();

        IList<IDevice> GetConnectedDevices();
    }
}
