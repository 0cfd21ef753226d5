using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.PairingManager
{
    /// <summary>
    /// What was read from one reachable instrument during discovery.
    /// </summary>
    public class ConnectableHi
    {
        public ConnectableHi(int id, string hiId, string partnerHiId, EnumEarSide earSide, string hiName, string guid, int rssi)
        {
            Id = id;
            HiId = hiId;
            PartnerHiId = partnerHiId;
            EarSide = earSide;
            HiName = hiName;
            Guid = guid;
            RssiSignalStrength = rssi;
        }

        public int Id { get; }

        public string HiId { get; }

        /// <summary>
        /// Empty when the instrument has no partner.
        /// </summary>
        public string PartnerHiId { get; }

        public EnumEarSide EarSide { get; }

        public string HiName { get; }

        public string Guid { get; }

        public int RssiSignalStrength { get; }
    }
}
