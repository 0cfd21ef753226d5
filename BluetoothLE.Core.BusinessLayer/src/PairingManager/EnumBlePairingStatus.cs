namespace BluetoothLE.Core.BusinessLayer.PairingManager
{
    /// <summary>
    /// Outcome of a pairing attempt.
    /// </summary>
    public enum EnumBlePairingStatus
    {
        PairingSuccess,
        FirmwareValidationFailed,
        PairingInProgress,
        AndroidBondFailed,
        AndroidConnectionSocketNotCreated,
        AndroidAssociationFailed
    }
}
