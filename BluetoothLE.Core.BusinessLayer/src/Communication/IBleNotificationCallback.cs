namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Implemented by the app UI to receive notified values; any number may be registered.
    /// </summary>
    public interface IBleNotificationCallback
    {
        /// <summary>
        /// The UUID is the lower-case characteristic UUID; the value is the battery level per side
        /// (Dictionary&lt;EnumEarSide, int&gt;) or the OBLE slider value (int).
        /// </summary>
        void NotificationReceived(string characteristicUuid, object value);
    }
}
