namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Implemented by the app UI to hear of connection changes; any number may be registered.
    /// </summary>
    public interface IBleConnectionCallback
    {
        void ConnectionChanged(EnumBleConnectionState connectionState);
    }
}
