using System.Collections.Generic;
using Autofac;
using BluetoothLE.Core.BusinessLayer.DataFetchingService;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Hands notified values to the app's IBleNotificationCallbacks, and stops the battery, OBLE
    /// volume and Fb4H notifications of the paired instruments when the link goes; pairing starts
    /// them again.
    /// </summary>
    public class BleNotificationManager : IBleNotificationManager
    {
        private readonly PairedHis _pairedHis;
        private IEnumerable<IBleNotificationCallback> _bleNotificationCallbacks;

        public BleNotificationManager(PairedHis pairedHis)
        {
            _pairedHis = pairedHis;

            ResolveContainerObjects();
        }

        /// <summary>
        /// Does nothing when no callback is registered.
        /// </summary>
        public void NotifyUi(string characteristicUuid, object value)
        {
            if (_bleNotificationCallbacks != null)
            {
                foreach (var callback in _bleNotificationCallbacks)
                {
                    callback.NotificationReceived(characteristicUuid, value);
                }
            }
        }

        /// <summary>
        /// The managers depend on this class, so they are resolved here rather than injected.
        /// </summary>
        public void UnRegisterNotifications()
        {
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                var batteryStatusManager = scope.Resolve<IBatteryStatusManager>();
                var obleVolumeManager = scope.Resolve<IObleVolumeManager>();
                foreach (var hi in _pairedHis.GetList())
                {
                    batteryStatusManager.UnRegisterBatteryStatus(hi);
                    obleVolumeManager.UnRegisterObleVolume(hi);
                }
                scope.Resolve<IDataFetchingService>().UnregisterFb4HNotification(_pairedHis.GetMasterHi());
            }
        }

        private void ResolveContainerObjects()
        {
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (scope.IsRegistered<IBleNotificationCallback>())
                {
                    _bleNotificationCallbacks = scope.Resolve<IEnumerable<IBleNotificationCallback>>();
                }
            }
        }
    }
}
