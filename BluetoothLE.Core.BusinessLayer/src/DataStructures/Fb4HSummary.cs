/*
 * Carries one day's hearing statistics as a SQLite row keyed by its date. It has no logic of its
 * own; Fb4HCalculator's rules describe how usage, level, effort, activity and the 48 half-hour
 * medians are derived.
 */
using SQLite;

namespace BluetoothLE.Core.BusinessLayer.DataStructures
{
    /// <summary>
    /// One day's hearing statistics; one record per MMddyyyy date.
    /// </summary>
    public class Fb4HSummary
    {
        /// <summary>
        /// Date strings in MMddyyyy form don't sort by time across years: 01012025 sorts before
        /// 12312024. Order records by a parsed date, not by this key.
        /// </summary>
        [PrimaryKey]
        public string Date { get; set; }

        /// <summary>
        /// Minutes the instruments were on.
        /// </summary>
        public int UsageTimeCounter { get; set; }

        /// <summary>
        /// Sound level distribution in percent: quiet, moderate and noisy.
        /// </summary>
        public int Low { get; set; }
        /// <summary>
        /// By the calculator's rule, Low and Moderate are rounded down and High takes the rest of
        /// 100, so 33 and 33 leave 34 and the three add up to 100.
        /// </summary>
        public int Moderate { get; set; }
        public int High { get; set; }

        public int MaximumdB { get; set; }
        /// <summary>
        /// Math.Round rounds halves to even, so levels 60 and 61 (mean 60.5) give 60.
        /// </summary>
        public int AveragedB { get; set; }

        public bool IsListeningEffortAvailable { get; set; }

        /// <summary>
        /// Listening effort in percent.
        /// </summary>
        public int ListeningEffort { get; set; }

        /// <summary>
        /// The calculator returns the activity pattern as a 0 to 1 fraction, so 45 own-voice
        /// windows in 10 minutes give 45 / 150 = 0.3, while CommunicationBar holds percent.
        /// </summary>
        public bool IsCommunicationBarAvailable { get; set; }

        /// <summary>
        /// Activity pattern in percent.
        /// </summary>
        public int CommunicationBar { get; set; }

        /// <summary>
        /// Mean1 to Mean48: median level in dB of each half hour of the day.
        /// </summary>
        public int Mean1 { get; set; }
        /// <summary>
        /// For an even count, each half-hour median is the floor of the mean of the two middle
        /// values, so 60 and 63 give 61.
        /// </summary>
        public int Mean2 { get; set; }
        public int Mean3 { get; set; }
        public int Mean4 { get; set; }
        public int Mean5 { get; set; }
        public int Mean6 { get; set; }
        public int Mean7 { get; set; }
        public int Mean8 { get; set; }
        public int Mean9 { get; set; }
        public int Mean10 { get; set; }
        public int Mean11 { get; set; }
        public int Mean12 { get; set; }
        public int Mean13 { get; set; }
        public int Mean14 { get; set; }
        public int Mean15 { get; set; }
        public int Mean16 { get; set; }
        public int Mean17 { get; set; }
        public int Mean18 { get; set; }
        public int Mean19 { get; set; }
        public int Mean20 { get; set; }
        public int Mean21 { get; set; }
        public int Mean22 { get; set; }
        public int Mean23 { get; set; }
        public int Mean24 { get; set; }
        public int Mean25 { get; set; }
        public int Mean26 { get; set; }
        public int Mean27 { get; set; }
        public int Mean28 { get; set; }
        public int Mean29 { get; set; }
        public int Mean30 { get; set; }
        public int Mean31 { get; set; }
        public int Mean32 { get; set; }
        public int Mean33 { get; set; }
        public int Mean34 { get; set; }
        public int Mean35 { get; set; }
        public int Mean36 { get; set; }
        public int Mean37 { get; set; }
        public int Mean38 { get; set; }
        public int Mean39 { get; set; }
        public int Mean40 { get; set; }
        public int Mean41 { get; set; }
        public int Mean42 { get; set; }
        public int Mean43 { get; set; }
        public int Mean44 { get; set; }
        public int Mean45 { get; set; }
        public int Mean46 { get; set; }
        public int Mean47 { get; set; }
        public int Mean48 { get; set; }
    }
}
