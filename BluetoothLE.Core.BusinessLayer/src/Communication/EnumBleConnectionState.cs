namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Adapter events and the connection states reported to the UI.
    /// </summary>
    public enum EnumBleConnectionState
    {
        BluetoothTurnedOn,
        BluetoothTurnedOff,
        RfModeConnected,
        RfModeDisconnected,
        OnHiReConnected,
        OnHiReConnectionFailed,
        AcousticModeFallback,
        LeftHiDisconnected,
        RightHiDisconnected,
        FirmwareUpdatReconnectionFailed
    }
}
