using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Droid.ApplicationLayer.Manager
{
    /// <summary>
    /// Not exported: the scheduled alarm's pending intent is the app's own, so it reaches the
    /// receiver without other apps being able to send to it.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class BleBroadcastReceiver : BroadcastReceiver
    {
        private IBleConnectionManager _connectionManager;

        public override void OnReceive(Context context, Intent intent)
        {
            // The connection manager is looked up again on each broadcast; if it is not
            // registered, the field keeps its earlier value, or null on the first call.
            ResolveContainerObjects();
            if (CustomIntentActions.UpdateConnectionState.ToString().Equals(intent.Action))
            {
                // The wake lock keeps the device awake while reconnection polling runs, and is
                // released as soon as the call returns.
                var pm = (PowerManager) ((Context) AppData.Context).GetSystemService(Context.PowerService);
                var wl = pm.NewWakeLock(WakeLockFlags.Full, "wake log");

                //Acquire the lock
                wl.Acquire();

                // force initiate reconnection
                _connectionManager.RunReconnectionPolling();

                //Release the lock
                wl.Release();
            }
        }

        private void ResolveContainerObjects()
        {
            // The lifetime scope is disposed right after the lookup, so whatever is resolved
            // should be registered as a single instance, owned by the root container.
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (scope.IsRegistered<IBleConnectionManager>())
                {
                    _connectionManager = scope.Resolve<IBleConnectionManager>();
                }
            }
        }
    }
}
