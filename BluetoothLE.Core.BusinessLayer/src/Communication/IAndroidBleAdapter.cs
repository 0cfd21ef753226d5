using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Android-only bonding and GATT handling.
    /// </summary>
    public interface IAndroidBleAdapter
    {
        void CreateBond(IDevice hi);

        bool IsBleDeviceBonded(IDevice hi);

        void CloseGattReference(IDevice device);
    }
}
