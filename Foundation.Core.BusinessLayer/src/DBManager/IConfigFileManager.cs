using Foundation.Core.BusinessLayer.DataStructures;

namespace Foundation.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Keeps the hearing instrument's config file read at pairing.
    /// </summary>
    public interface IConfigFileManager
    {
        /// <summary>
        /// The stored config file; null when none has been read yet.
        /// </summary>
        ConfigFile GetConfigFile();

        /// <summary>
        /// Replaces the stored config file.
        /// </summary>
        void SaveConfigFile(ConfigFile configFile);
    }
}
