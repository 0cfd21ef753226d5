namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Passes notified values to the UI and stops the notifications of the paired instruments.
    /// </summary>
    public interface IBleNotificationManager
    {
        void NotifyUi(string characteristicUuid, object value);

        void UnRegisterNotifications();
    }
}
