/*
 * Reports platform details for Android: the OS name, OS release, device manufacturer and model,
 * the app version read from the package manager, and an App Center key chosen by application type.
 * The package lookups and the key choice use the shared AppData context and application name.
 */
using System;
using Android.Content;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Manager;

namespace Foundation.Droid.ApplicationLayer.Utilities
{
    public class ApplicationUtils : ApplicationUtilsBase
    {
        public ApplicationUtils(IFoundationConfigurationManager configurationManager, ILocalizationManager localizationManager)
            : base(configurationManager, localizationManager)
        {
        }

        public override string GetOsName()
        {
            return "Android";
        }

        public override string GetOsVersion()
        {
            return global::Android.OS.Build.VERSION.Release;
        }

        public override string GetDeviceName()
        {
            return $"{(global::Android.OS.Build.Manufacturer)} {(global::Android.OS.Build.Model)}";
        }

        public override string GetAppMajorMinorPatchVersion()
        {
            Context context = AppData.Context;
            var version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            var result = version;

            if (string.IsNullOrEmpty(version))
            {
                result = string.Empty;
            }
            else if (version.Contains("."))
            {
                var versionArray = version.Split('.');

                if (versionArray.Length >= 3)
                {
                    var major = versionArray[0];
                    var minor = versionArray[1];
                    var patch = versionArray[2];
                    result = $"{major}.{minor}.{patch}";
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the full version name with no trimming; only a null or empty value is
        /// normalized, to an empty string.
        /// </summary>
        public override string GetAppVersion()
        {
            string version = AppData.Context.PackageManager.GetPackageInfo(AppData.Context.PackageName, 0).VersionName;

            if (string.IsNullOrEmpty(version))
            {
                version = string.Empty;
            }

            return version;
        }

        public override string GetAppCenterKey()
        {
            string key;

            switch (AppData.ApplicationName)
            {
                case EnumApplication.UserSupport:
                    key = "<APP_CENTER_KEY_USER_SUPPORT>";
                    break;

                case EnumApplication.Quickfix:
                    key = "<APP_CENTER_KEY_QUICKFIX>";
                    break;

                // Any application type other than the two listed gets an empty key.
                default:
                    key = string.Empty;
                    break;
            }

            return key;
        }
    }
}
