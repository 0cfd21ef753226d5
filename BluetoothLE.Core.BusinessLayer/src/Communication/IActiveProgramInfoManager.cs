using System.Collections.Generic;
using BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Follows the active program info of the paired hearing instruments.
    /// </summary>
    public interface IActiveProgramInfoManager
    {
        /// <summary>
        /// Called after a control write: (re)starts the reads of the active program info.
        /// </summary>
        void StartActiveProgramInfoTimer();

        /// <summary>
        /// The latest info per side; never null (empty when nothing is known).
        /// </summary>
        Dictionary<EnumEarSide, ActiveProgramInfo> GetLatestActiveProgramInfo();

        /// <summary>
        /// Persists the given info per side.
        /// </summary>
        void SaveActiveProgramInfo(Dictionary<EnumEarSide, ActiveProgramInfo> info);
    }
}
