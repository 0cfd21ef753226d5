namespace BluetoothLE.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// UUIDs of characteristics in the <see cref="Services.TaltalinHi"/> service.
    /// </summary>
    public static class TaltalinHiService
    {
        /// <summary>
        /// Characteristic the five-byte command frames are written to.
        /// </summary>
        public const string AdvancedControlCommand = "8B82C0DE-0F0C-40BB-B422-3770FA72A864";
    }
}
