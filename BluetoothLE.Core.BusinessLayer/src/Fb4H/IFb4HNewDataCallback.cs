using System.Collections.Generic;
using BluetoothLE.Core.BusinessLayer.DataStructures;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Fb4H
{
    /// <summary>
    /// Implemented by the app's UI to hear about new Fb4H data.
    /// </summary>
    public interface IFb4HNewDataCallback
    {
        /// <summary>
        /// The raw 15 packages of a batch and the side they were read from.
        /// </summary>
        void Fb4HDataUpdated(List<Fb4HPackage> fb4HPackages, EnumEarSide earSide);

        /// <summary>
        /// The day's statistics were saved; true the first time listening effort is available today.
        /// </summary>
        void Fb4HDataUpdated(bool listeningEffortNewlyAvailable);
    }
}
