using BluetoothLE.Core.BusinessLayer.DataStructures;

namespace BluetoothLE.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Stores the daily Fb4H records, keyed by their MMddyyyy date.
    /// </summary>
    public interface IFb4HDataManager
    {
        /// <summary>
        /// Null when no record exists for the date.
        /// </summary>
        Fb4HCalculationDetails GetFb4HCalculationDetails(string date);

        /// <summary>
        /// Null when no record exists for the date.
        /// </summary>
        Fb4HSummary GetFb4HSummary(string date);

        /// <summary>
        /// Inserts the record or replaces the one with the same date.
        /// </summary>
        void SaveFb4HCalculationDetails(Fb4HCalculationDetails details);

        /// <summary>
        /// Inserts the record or replaces the one with the same date.
        /// </summary>
        void SaveFb4HSummary(Fb4HSummary summary);
    }
}
