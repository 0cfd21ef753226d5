namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Process-wide state shared by all layers: app identity, platform, paths and the Android context.
    /// </summary>
    public static class AppData
    {
        public static EnumPlatform ApplicationPlatform { get; set; }

        public static EnumApplication ApplicationName { get; set; }

        public static EnumBrand ApplicationBrand { get; set; }

        public static bool IsAlphaBuild { get; set; }

        public static bool IsAppUpdated { get; set; }

        /// <summary>
        /// Path of the SQLite database; null until a bootstrapper chooses it.
        /// </summary>
        public static string DbPath { get; set; }

        public static string LogFilePath { get; set; }

        /// <summary>
        /// The Android application context; dynamic so the portable core needs no Android reference.
        /// </summary>
        public static dynamic Context { get; set; }

        public static EnumAppState AppState { get; set; }
    }
}
