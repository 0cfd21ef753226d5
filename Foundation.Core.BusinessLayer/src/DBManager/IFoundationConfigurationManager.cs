using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Persistent app settings.
    /// </summary>
    public interface IFoundationConfigurationManager
    {
        /// <summary>
        /// Device id (IDevice.Id.ToString()) of the left instrument; null when none is paired.
        /// </summary>
        string RfAddressLeft { get; set; }

        string RfAddressRight { get; set; }

        EnumEarSide PairedHiSide { get; set; }

        bool IsBinuaralPairing { get; set; }

        EnumAppMode AppMode { get; set; }

        bool IsAcousticPairingDone { get; set; }

        bool IsHiInRfState { get; set; }

        bool IsAadEnabled { get; set; }

        EnumLanguage Language { get; set; }

        bool IsLanguageInitialized { get; set; }

        EnumApplication AppName { get; set; }

        EnumPlatform AppPlatform { get; set; }

        EnumBrand AppBrand { get; set; }

        bool IsAlphaBuild { get; set; }

        /// <summary>
        /// Installed version (major.minor.patch) stored at the last start; null on a fresh install.
        /// </summary>
        string AppVersion { get; set; }

        int AppLaunchCount { get; set; }

        EnumRateTheAppState RateTheAppState { get; set; }

        /// <summary>
        /// URL whose text is the published app version; null or empty skips the check.
        /// </summary>
        string VersionCheckUrl { get; set; }

        /// <summary>
        /// Outcome of the last version check.
        /// </summary>
        EnumAppVersionStatus AppVersionStatus { get; set; }
    }
}
