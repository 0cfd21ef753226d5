/*
 * Declares one save per setting kind for the last value sent; CommandPersistence implements it.
 */
using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// Store for the last value sent for each setting kind.
    /// </summary>
    public interface ICommandPersistence
    {
        void SaveProgramValue(byte value);

        void SaveReceiverMuteValue(byte value);

        /// <summary>
        /// In CommandPersistence a side overload writes its own per-side key, so it never replaces
        /// the value saved without a side.
        /// </summary>
        void SaveReceiverMuteValue(byte value, EnumEarSide hiSide);

        void SaveVolumeValue(byte value);

        void SaveVolumeValue(byte value, EnumEarSide hiSide);

        void SaveTinnitusVolumeValue(byte value);

        void SaveTinnitusVolumeValue(byte value, EnumEarSide hiSide);

        void SaveSoundControlValue(byte value);

        void SaveCrossControlValue(byte value);

        void SaveLowBatteryIntervalValue(byte value);
    }
}
