namespace BluetoothLE.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// UUIDs of the GATT services the commands are written to.
    /// </summary>
    public static class Services
    {
        /// <summary>
        /// The hearing instrument service (version 6), which holds the control characteristics.
        /// </summary>
        public const string TaltalinHi = "8B82AA06-0F0C-40BB-B422-3770FA72A864";
    }
}
