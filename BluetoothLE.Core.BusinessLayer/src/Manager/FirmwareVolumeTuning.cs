namespace BluetoothLE.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Highest volume step of the instrument firmware; CommandFactory sends volume as this maximum
    /// less the chosen level.
    /// </summary>
    public class FirmwareVolumeTuning
    {
        public const int MaxVolumeLevel = 20;

        /// <summary>
        /// No firmware-specific step count is known, so every firmware gets the default maximum.
        /// </summary>
        public int GetMaxVolumeLevel()
        {
            return MaxVolumeLevel;
        }
    }
}
