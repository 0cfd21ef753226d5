using System.Linq;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DataStructures;
using Foundation.Core.BusinessLayer.DBManager;
using SQLite;

namespace BluetoothLE.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Keeps the config file read at pairing as the single row of its table in the SQLite
    /// database at AppData.DbPath; the table is created on first use.
    /// </summary>
    public class ConfigFileManager : IConfigFileManager
    {
        public ConfigFile GetConfigFile()
        {
            using (var db = Open())
            {
                return db.Table<ConfigFile>().FirstOrDefault();
            }
        }

        /// <summary>
        /// A null config file only removes the stored one.
        /// </summary>
        public void SaveConfigFile(ConfigFile configFile)
        {
            using (var db = Open())
            {
                db.RunInTransaction(() =>
                {
                    db.DeleteAll<ConfigFile>();
                    if (configFile != null)
                        db.Insert(configFile);
                });
            }
        }

        private static SQLiteConnection Open()
        {
            var db = new SQLiteConnection(AppData.DbPath);
            db.CreateTable<ConfigFile>();
            return db;
        }
    }
}
