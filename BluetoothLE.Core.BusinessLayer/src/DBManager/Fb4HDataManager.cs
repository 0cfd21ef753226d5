/*
 * Each call opens its own SQLite connection at AppData.DbPath, makes sure both Fb4H tables exist,
 * runs a single lookup or upsert by the record's primary key, and disposes the connection. The
 * class keeps no state between calls.
 */
using BluetoothLE.Core.BusinessLayer.DataStructures;
using Foundation.Core.BusinessLayer.Configuration;
using SQLite;

namespace BluetoothLE.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Keeps the daily Fb4H records in the SQLite database at AppData.DbPath; the tables are
    /// created on first use.
    /// </summary>
    public class Fb4HDataManager : IFb4HDataManager
    {
        public Fb4HCalculationDetails GetFb4HCalculationDetails(string date)
        {
            using (var db = Open())
            {
                return db.Find<Fb4HCalculationDetails>(date);
            }
        }

        public Fb4HSummary GetFb4HSummary(string date)
        {
            using (var db = Open())
            {
                return db.Find<Fb4HSummary>(date);
            }
        }

        public void SaveFb4HCalculationDetails(Fb4HCalculationDetails details)
        {
            using (var db = Open())
            {
                // InsertOrReplace swaps the whole row, so fields left unset in details overwrite
                // the stored ones.
                db.InsertOrReplace(details);
            }
        }

        public void SaveFb4HSummary(Fb4HSummary summary)
        {
            using (var db = Open())
            {
                db.InsertOrReplace(summary);
            }
        }

        private static SQLiteConnection Open()
        {
            var db = new SQLiteConnection(AppData.DbPath);
            // Both tables are created on each open, reads included, so a lookup before any save
            // returns null rather than failing on a missing table.
            db.CreateTable<Fb4HCalculationDetails>();
            db.CreateTable<Fb4HSummary>();
            return db;
        }
    }
}
