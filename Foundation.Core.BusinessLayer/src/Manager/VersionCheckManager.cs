/*
 * Compares the published app version with the installed one, away from the caller's thread.
 * GetAppVersionStatus runs CheckVersion on the thread pool. CheckVersion fetches text through
 * INetworkDataFetcher, parses both sides with System.Version, writes the result to the
 * configuration's AppVersionStatus and then logs it. The stored status is overwritten on every
 * call, even when the result is Unknown.
 */
using System;
using System.Threading.Tasks;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;

namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Reads the published version text from the URL in the VersionCheckUrl setting, compares it
    /// with the installed major.minor.patch version and stores the outcome in AppVersionStatus.
    /// No URL, a failed fetch or an unreadable version give Unknown.
    /// </summary>
    public class VersionCheckManager : IVersionCheckManager
    {
        private const string LogTag = "VersionCheckManager";

        private readonly IFoundationConfigurationManager _configurationManager;
        private readonly INetworkDataFetcher _networkDataFetcher;
        private readonly ApplicationUtilsBase _applicationUtils;
        private readonly ILogger _logger;

        public VersionCheckManager(IFoundationConfigurationManager configurationManager, INetworkDataFetcher networkDataFetcher,
            ApplicationUtilsBase applicationUtils, ILogger logger)
        {
            _configurationManager = configurationManager;
            _networkDataFetcher = networkDataFetcher;
            _applicationUtils = applicationUtils;
            _logger = logger;
        }

        public Task<EnumAppVersionStatus> GetAppVersionStatus(bool isUserTriggered)
        {
            // Task.Run keeps the blocking Retrieve call off the caller's thread; an exception
            // inside CheckVersion, for example from new Uri on a malformed URL, surfaces when the
            // task is awaited.
            return Task.Run(() => CheckVersion(isUserTriggered));
        }

        private EnumAppVersionStatus CheckVersion(bool isUserTriggered)
        {
            var status = EnumAppVersionStatus.Unknown;
            var url = _configurationManager.VersionCheckUrl;
            if (string.IsNullOrEmpty(url) == false)
            {
                var published = _networkDataFetcher.Retrieve(new Uri(url));
                // Trim drops surrounding whitespace such as a trailing newline. A null result from
                // Retrieve stays null and makes TryParse fail, so the status stays Unknown.
                if (Version.TryParse(published?.Trim(), out var publishedVersion)
                    && Version.TryParse(_applicationUtils.GetAppMajorMinorPatchVersion(), out var installedVersion))
                {
                    // Equal versions, and an installed version newer than the published one, both
                    // give UpToDate. Example: published 2.0.0 against installed 1.9.9 gives
                    // UpdateAvailable. Published "2.0" against installed "2.0.0" gives UpToDate,
                    // because Version counts a missing component as lower.
                    status = publishedVersion > installedVersion ? EnumAppVersionStatus.UpdateAvailable : EnumAppVersionStatus.UpToDate;
                }
            }

            // Written even when the status is Unknown, so a failed check replaces an earlier
            // result.
            _configurationManager.AppVersionStatus = status;
            _logger.Log(LogTag, "Version check (user triggered : " + isUserTriggered + ") : " + status);
            return status;
        }
    }
}
