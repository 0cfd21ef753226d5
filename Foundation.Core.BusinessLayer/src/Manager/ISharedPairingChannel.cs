using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Pairing ids per brand and side, shared between apps.
    /// </summary>
    public interface ISharedPairingChannel
    {
        bool IsPairingIdExists(EnumEarSide hiSide);

        bool IsPairingIdChanged(byte pairingId, EnumEarSide hiSide);

        byte GetPairingId(EnumEarSide hiSide);

        void SavePairingId(int pairingNumber, EnumEarSide hiSide);
    }
}
