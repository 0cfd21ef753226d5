namespace BluetoothLE.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// UUIDs of the hearing instrument service per firmware generation.
    /// </summary>
    public static class HiInformation
    {
        /// <summary>
        /// Hearing instrument service of firmware 5.
        /// </summary>
        public const string TaltalinHiServiceV5 = "8B82AA05-0F0C-40BB-B422-3770FA72A864";

        /// <summary>
        /// Hearing instrument service of firmware 6 and 7; the same as <see cref="Services.TaltalinHi"/>.
        /// </summary>
        public const string TaltalinHiServiceV6 = Services.TaltalinHi;
    }
}
