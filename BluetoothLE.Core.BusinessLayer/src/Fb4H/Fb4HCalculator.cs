using System;
using System.Collections.Generic;
using System.Linq;
using BluetoothLE.Core.BusinessLayer.DataStructures;

namespace BluetoothLE.Core.BusinessLayer.Fb4H
{
    /// <summary>
    /// The daily Fb4H figures. Rules (levels in dB; an empty list gives 0):
    /// <list type="bullet">
    /// <item>Usage time in minutes = LastKnownOpTimer - FirstKnownOpTimer + PreviousDayOpTimerGap
    /// + NextDayOpTimerGap.</item>
    /// <item>Median: the middle of the sorted values; for an even count the mean of the two middle
    /// values, rounded down.</item>
    /// <item>Average: the arithmetic mean, rounded to the nearest dB.</item>
    /// <item>Maximum: the largest value.</item>
    /// <item>Sound level distribution in percent: quiet = share of values below 50 dB, moderate =
    /// share from 50 to 69 dB, both rounded down; noisy (70 dB and more) takes the rest of 100.</item>
    /// <item>Listening effort in percent = mean of two shares, rounded: the demanding share of the
    /// day's classified windows (speech in noise plus noise over all six situations; the windless
    /// counts when the day has windless minutes, else the windnoise counts) and the share of the
    /// given levels at 70 dB or more.</item>
    /// <item>Activity pattern, 0 to 1: the share of four-second windows with own voice among the
    /// given minutes = sum of their OwnVoiceRaw / (15 x their count).</item>
    /// </list>
    /// </summary>
    public class Fb4HCalculator
    {
        private const int ModerateLevel = 50;
        private const int NoisyLevel = 70;
        private const double WindowsPerMinute = 15.0;

        public int CalculateUsageTime(Fb4HCalculationDetails details)
        {
            return details.LastKnownOpTimer - details.FirstKnownOpTimer
                   + details.PreviousDayOpTimerGap + details.NextDayOpTimerGap;
        }

        public int CalculateMedian(List<int> values)
        {
            if (values.Count == 0)
                return 0;
            var sorted = values.OrderBy(v => v).ToList();
            var middle = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }

        public int CalculateAverageDb(List<int> values)
        {
            return values.Count == 0 ? 0 : (int)Math.Round(values.Average());
        }

        public int CalculateMaximumDb(List<int> maxLevels)
        {
            return maxLevels.Count == 0 ? 0 : maxLevels.Max();
        }

        public void CalculateSoundLevelDistribution(List<int> noiseLevels, out int quiet, out int moderate, out int noisy)
        {
            quiet = moderate = noisy = 0;
            if (noiseLevels.Count == 0)
                return;
            quiet = 100 * noiseLevels.Count(l => l < ModerateLevel) / noiseLevels.Count;
            moderate = 100 * noiseLevels.Count(l => l >= ModerateLevel && l < NoisyLevel) / noiseLevels.Count;
            noisy = 100 - quiet - moderate;
        }

        public int CalculateListeningEffort(List<float> noiseLevels, Fb4HCalculationDetails details)
        {
            int demanding, all;
            if (details.WindlessMinutes > 0)
            {
                demanding = details.WindlessSpeechInNoiseMinutes + details.WindlessNoiseMinutes;
                all = demanding + details.WindlessSpeechInQuietMinutes + details.WindlessMusicMinutes
                      + details.WindlessCarMinutes + details.WindlessQuietMinutes;
            }
            else
            {
                demanding = details.WindnoiseSpeechInNoiseMinutes + details.WindnoiseNoiseMinutes;
                all = demanding + details.WindnoiseSpeechInQuietMinutes + details.WindnoiseMusicMinutes
                      + details.WindnoiseCarMinutes + details.WindnoiseQuietMinutes;
            }

            var demandingShare = all == 0 ? 0 : (double)demanding / all;
            var loudShare = noiseLevels.Count == 0 ? 0 : (double)noiseLevels.Count(l => l >= NoisyLevel) / noiseLevels.Count;
            return (int)Math.Round(50 * (demandingShare + loudShare));
        }

        public double CalculateActivityPattern(List<int> ovdValues)
        {
            return ovdValues.Count == 0 ? 0 : ovdValues.Sum() / (WindowsPerMinute * ovdValues.Count);
        }
    }
}
