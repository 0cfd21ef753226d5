/*
 * Connects Plugin.BLE devices to Android's native Bluetooth API. It casts a device's NativeDevice
 * to BluetoothDevice to start bonding or read the bond state, and it closes the device's GATT
 * connection.
 */
using Android.Bluetooth;
using BluetoothLE.Core.BusinessLayer.Communication;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Droid.ApplicationLayer.Communication
{


    public class AndroidBleAdapter : IAndroidBleAdapter
    {

        /// <summary>
        /// Holds the native device from the latest CreateBond or IsBleDeviceBonded call, and each
        /// call overwrites it.
        /// </summary>
        private BluetoothDevice _bluetoothdevice;

        public void CreateBond(IDevice hi)
        {
            _bluetoothdevice = (BluetoothDevice)hi.NativeDevice;
            _bluetoothdevice.CreateBond();
        }

        public bool IsBleDeviceBonded(IDevice hi)
        {
            _bluetoothdevice = (BluetoothDevice)hi.NativeDevice;
            return Bond.Bonded == _bluetoothdevice.BondState;
        }

        public void CloseGattReference(IDevice device)
        {
            ((Plugin.BLE.Android.Device)device)?.CloseGatt();
        }
    }
}
