namespace Foundation.Core.BusinessLayer.DataStructures
{
    /// <summary>
    /// The hearing instrument's config file (75 bytes; the byte layout is written down in the BLE
    /// layer's BleAnswerParser).
    /// </summary>
    public class ConfigFile
    {
        /// <summary>
        /// The instrument supports automatic activity detection.
        /// </summary>
        public bool Aad { get; set; }

        public bool OwnVoiceDetectionTraining { get; set; }

        /// <summary>
        /// ProgramNameLabel of each program number (the index); 0 means no program.
        /// </summary>
        public byte[] ProgramNameLabels { get; set; }
    }
}
