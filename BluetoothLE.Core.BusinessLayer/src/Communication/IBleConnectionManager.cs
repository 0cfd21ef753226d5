/*
 * Declares how connection changes are registered, optionally with already connected instruments,
 * and how the paired instruments are reconnected, directly or by polling.
 */
using System.Collections.Generic;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Keeps the paired hearing instruments connected.
    /// </summary>
    public interface IBleConnectionManager
    {
        void RegisterConnectionChanges(IList<IDevice> connectedHis = null, bool isRegistrationRequired = false);

        void UnRegisterConnectionChanges();

        void ReconnectHis();

        void RunReconnectionPolling();
    }
}
