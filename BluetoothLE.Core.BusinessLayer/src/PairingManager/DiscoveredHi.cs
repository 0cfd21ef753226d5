using System.Collections.Generic;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.PairingManager
{
    /// <summary>
    /// One entry the user can pick: a single instrument, or a partner pair (side UnsupportedBimodal,
    /// two Guids).
    /// </summary>
    public class DiscoveredHi
    {
        public DiscoveredHi(EnumEarSide earSide, string hiName, int index, bool isUnilateral, List<string> guids,
            Dictionary<EnumEarSide, int> rssiBySide)
        {
            EarSide = earSide;
            HiName = hiName;
            Index = index;
            IsUnilateral = isUnilateral;
            Guids = guids;
            RssiBySide = rssiBySide;
        }

        public EnumEarSide EarSide { get; }

        public string HiName { get; }

        public int Index { get; }

        /// <summary>
        /// True for an instrument without partner or in re-pairing state.
        /// </summary>
        public bool IsUnilateral { get; }

        /// <summary>
        /// Device ids (IDevice.Id.ToString()) of the instruments of this entry.
        /// </summary>
        public List<string> Guids { get; }

        public Dictionary<EnumEarSide, int> RssiBySide { get; }
    }
}
