/*
 * Abstract base that each platform subclasses to report OS, device and version facts.
 * VersionCheckManager parses GetAppMajorMinorPatchVersion with Version.TryParse, so the result
 * must be a dotted numeric string such as "1.4.2", or the version check yields Unknown.
 */
using Foundation.Core.BusinessLayer.DBManager;

namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Platform facts: OS, device, app version and App Center key.
    /// </summary>
    public abstract class ApplicationUtilsBase
    {
        /// <summary>
        /// Held for subclasses; the base itself never reads either field.
        /// </summary>
        protected readonly IFoundationConfigurationManager _configurationManager;
        protected readonly ILocalizationManager _localizationManager;

        protected ApplicationUtilsBase(IFoundationConfigurationManager configurationManager, ILocalizationManager localizationManager)
        {
            _configurationManager = configurationManager;
            _localizationManager = localizationManager;
        }

        public abstract string GetOsName();

        public abstract string GetOsVersion();

        public abstract string GetDeviceName();

        /// <summary>
        /// Installed version cut to major.minor.patch.
        /// </summary>
        public abstract string GetAppMajorMinorPatchVersion();

        public abstract string GetAppVersion();

        public abstract string GetAppCenterKey();
    }
}
