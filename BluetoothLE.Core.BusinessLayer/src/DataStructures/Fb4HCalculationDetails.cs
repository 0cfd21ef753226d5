using SQLite;

namespace BluetoothLE.Core.BusinessLayer.DataStructures
{
    /// <summary>
    /// The running figures behind one day's statistics; one record per MMddyyyy date.
    /// </summary>
    public class Fb4HCalculationDetails
    {
        [PrimaryKey]
        public string Date { get; set; }

        public int FirstKnownOpTimer { get; set; }
        public int LastKnownOpTimer { get; set; }

        /// <summary>
        /// Today's share of the timer gap since yesterday's last batch.
        /// </summary>
        public int PreviousDayOpTimerGap { get; set; }

        /// <summary>
        /// This day's share of the timer gap up to the next day's first batch.
        /// </summary>
        public int NextDayOpTimerGap { get; set; }

        public int WindlessMinutes { get; set; }
        public int WindnoiseMinutes { get; set; }

        public int WindlessSpeechInQuietMinutes { get; set; }
        public int WindlessSpeechInNoiseMinutes { get; set; }
        public int WindlessNoiseMinutes { get; set; }
        public int WindlessMusicMinutes { get; set; }
        public int WindlessCarMinutes { get; set; }
        public int WindlessQuietMinutes { get; set; }

        public int WindnoiseSpeechInQuietMinutes { get; set; }
        public int WindnoiseSpeechInNoiseMinutes { get; set; }
        public int WindnoiseNoiseMinutes { get; set; }
        public int WindnoiseMusicMinutes { get; set; }
        public int WindnoiseCarMinutes { get; set; }
        public int WindnoiseQuietMinutes { get; set; }
    }
}
