namespace BluetoothLE.Core.BusinessLayer.DataStructures
{
    /// <summary>
    /// One minute of Fb4H data (byte layout in BleAnswerParser). A minute has 15 four-second
    /// windows; the raw values count windows.
    /// </summary>
    public class Fb4HPackage
    {
        /// <summary>
        /// Mean sound level of the minute in dB.
        /// </summary>
        public int LevelMean { get; set; }

        /// <summary>
        /// Maximum sound level of the minute in dB.
        /// </summary>
        public int LevelMax { get; set; }

        /// <summary>
        /// Share of the minute with wind noise, 0 to 1; 0.1 or less counts as windless.
        /// </summary>
        public double Wind { get; set; }

        public int Class1Raw { get; set; }
        public int Class2Raw { get; set; }
        public int Class3Raw { get; set; }
        public int Class4Raw { get; set; }
        public int Class5Raw { get; set; }
        public int Class6Raw { get; set; }

        /// <summary>
        /// Windows in which the wearer's own voice was detected.
        /// </summary>
        public int OwnVoiceRaw { get; set; }

        /// <summary>
        /// The instrument's operation timer in minutes at the end of this minute.
        /// </summary>
        public int OperationTimeCounter { get; set; }
    }
}
