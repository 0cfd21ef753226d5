/*
 * Keeps each setting as one text row keyed by the calling property's name, which CallerMemberName
 * passes to Get and Set, so renaming a property loses access to its stored row. Values are written
 * as invariant-culture text and converted back on read, enums by name. Every read and write opens
 * a connection to the current AppData.DbPath and closes it straight after.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Foundation.Core.BusinessLayer.Configuration;
using SQLite;

namespace Foundation.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Settings kept in the FoundationSetting table of the SQLite database at AppData.DbPath, one row
    /// per property (key = property name). A setting never written reads as its default.
    /// </summary>
    public class FoundationConfigurationManager : IFoundationConfigurationManager
    {
        /// <summary>
        /// The path the table was last created in; when AppData.DbPath changes, Open creates the
        /// table in the new file.
        /// </summary>
        private string _tableCreatedFor;

        public string RfAddressLeft { get => Get<string>(null); set => Set(value); }

        public string RfAddressRight { get => Get<string>(null); set => Set(value); }

        public EnumEarSide PairedHiSide { get => Get(EnumEarSide.None); set => Set(value); }

        public bool IsBinuaralPairing { get => Get(false); set => Set(value); }

        public EnumAppMode AppMode { get => Get(EnumAppMode.Uninitialized); set => Set(value); }

        public bool IsAcousticPairingDone { get => Get(false); set => Set(value); }

        public bool IsHiInRfState { get => Get(false); set => Set(value); }

        public bool IsAadEnabled { get => Get(false); set => Set(value); }

        public EnumLanguage Language { get => Get(EnumLanguage.English); set => Set(value); }

        public bool IsLanguageInitialized { get => Get(false); set => Set(value); }

        /// <summary>
        /// The zero members are the defaults here: RRCall, Android and Zentario.
        /// </summary>
        public EnumApplication AppName { get => Get(default(EnumApplication)); set => Set(value); }

        public EnumPlatform AppPlatform { get => Get(default(EnumPlatform)); set => Set(value); }

        public EnumBrand AppBrand { get => Get(default(EnumBrand)); set => Set(value); }

        public bool IsAlphaBuild { get => Get(false); set => Set(value); }

        public string AppVersion { get => Get<string>(null); set => Set(value); }

        public int AppLaunchCount { get => Get(0); set => Set(value); }

        public EnumRateTheAppState RateTheAppState { get => Get(EnumRateTheAppState.None); set => Set(value); }

        public string VersionCheckUrl { get => Get<string>(null); set => Set(value); }

        public EnumAppVersionStatus AppVersionStatus { get => Get(EnumAppVersionStatus.Unknown); set => Set(value); }

        private T Get<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            FoundationSetting setting;
            using (var connection = Open())
            {
                setting = connection.Find<FoundationSetting>(key);
            }

            // With no row yet, the property's own default is returned, such as Uninitialized for
            // AppMode.
            if (setting == null)
            {
                return defaultValue;
            }

            // A null value is only written for a null string, and it reads back as null.
            if (setting.Value == null)
            {
                return default(T);
            }

            // Convert.ChangeType cannot turn text into an enum, so enums go through Enum.Parse,
            // which takes the stored name.
            if (typeof(T).IsEnum)
            {
                return (T) Enum.Parse(typeof(T), setting.Value);
            }

            // Uses the same invariant culture as Set, so a count written as "12" or a bool written
            // as "True" reads back correctly whatever the device culture.
            return (T) Convert.ChangeType(setting.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        private void Set<T>(T value, [CallerMemberName] string key = null)
        {
            // InsertOrReplace on the primary key keeps one row per property; each write replaces
            // the previous one.
            var setting = new FoundationSetting { Key = key, Value = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture) };
            using (var connection = Open())
            {
                connection.InsertOrReplace(setting);
            }
        }

        /// <summary>
        /// Opens the database at the current AppData.DbPath, creating the table on first use.
        /// </summary>
        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(AppData.DbPath);
            if (_tableCreatedFor != AppData.DbPath)
            {
                connection.CreateTable<FoundationSetting>();
                _tableCreatedFor = AppData.DbPath;
            }

            return connection;
        }
    }
}
