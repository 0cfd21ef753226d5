/*
 * Tests the app reading the config file and Fb4H batches from the simulated right instrument, and
 * the daily Fb4H statistics built from those batches. Helpers build a 93-byte batch, cut it into
 * indexed 19-byte frames, and recover which frame indexes the app requested by filtering its
 * writes to the control characteristic. Each test pairs through AppHarness before reading, and
 * several first save Fb4HCalculationDetails so the batch timer compares as newer or older.
 * Expected dates, half hours and usage caps come from the wall clock through Today and
 * MinutesSinceMidnight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DataFetchingService;
using BluetoothLE.Core.BusinessLayer.DataStructures;
using BluetoothLE.Core.BusinessLayer.DBManager;
using BluetoothLE.Core.BusinessLayer.Fb4H;
using Foundation.Core.BusinessLayer.DBManager;
using Plugin.BLE.Simulation;
using Xunit;

namespace HearingRemote.Tests
{
    public class Fb4HTests
    {
        /// <summary>
        /// Service and characteristic UUIDs on the simulated instrument: the tests push
        /// notifications on ConfigChar and Fb4HChar, and the app's frame requests are recognised as
        /// writes to ControlChar.
        /// </summary>
        private const string HiService = "8B82AA06-0F0C-40BB-B422-3770FA72A864";
        private const string ConfigChar = "C8F76C20-21B2-45B8-87F8-BD49A13EFF49";
        private const string Fb4HChar = "C8F73C59-21B2-45B8-87F8-BD49A13EFF49";
        private const string ControlChar = "8B82C0DE-0F0C-40BB-B422-3770FA72A864";

        /// <summary>
        /// Date key in Fb4HManager.DateFormat, used to save and look up today's details and summary
        /// records.
        /// </summary>
        private static string Today => DateTime.Now.ToString(Fb4HManager.DateFormat);

        /// <summary>
        /// Minutes since local midnight. The tests cap expected usage with it and use it to pick
        /// the current half-hour Mean property.
        /// </summary>
        private static int MinutesSinceMidnight => (int)DateTime.Now.TimeOfDay.TotalMinutes;

        /// <summary>93 Fb4H bytes: 15 packages of {mean, max, wind|ovd, c1|c2, c3|c4, c5|c6}, then the timer LSB first.</summary>
        private static byte[] Batch(int timer, Func<int, byte[]> package)
        {
            // Each package must be 6 bytes so that 15 of them plus the 3 timer bytes make 93.
            // Timer 5000 is 0x001388, so it is appended as 0x88, 0x13, 0x00.
            return Enumerable.Range(0, 15).SelectMany(package)
                .Concat(new[] { (byte)timer, (byte)(timer >> 8), (byte)(timer >> 16) }).ToArray();
        }

        /// <summary>A windless minute: own voice in 5 windows, 9 windows of speech in noise and 6 of quiet.</summary>
        private static byte[] Minute(int mean, int max) => new byte[] { (byte)mean, (byte)max, 0x05, 0x09, 0x00, 0x06 };

        /// <summary>
        /// Frame n is its index byte followed by file bytes 19n to 19n+18. A 93-byte batch gives
        /// frames 0 to 4, and the last one holds only 17 bytes, including the timer. The 75-byte
        /// config file fits in frames 0 to 3.
        /// </summary>
        private static byte[] Frame(byte[] file, int index) => new[] { (byte)index }.Concat(file.Skip(19 * index).Take(19)).ToArray();

        /// <summary>Frame indexes the instrument was asked for with the command id (8 config file, 9 Fb4H).</summary>
        private static List<int> Requests(SimulatedHearingInstrument hi, int commandId)
        {
            // A write counts as a request when it goes to ControlChar and the low four bits of its
            // second byte equal the command id. Its fifth byte is the frame index. The list keeps
            // writing order and includes every earlier request, pairing's as well.
            return hi.WrittenFrames.Where(w => w.CharacteristicUuid == ControlChar && (w.Data[1] & 0x0F) == commandId)
                .Select(w => (int)w.Data[4]).ToList();
        }

        /// <summary>
        /// Task.WhenAny does not throw when the task faults, so this only bounds the wait. The
        /// caller awaits the task afterwards to get its result or exception.
        /// </summary>
        private static async Task Within5s(Task task)
        {
            await Task.WhenAny(task, Task.Delay(5000));
            Assert.True(task.IsCompleted, "the read did not end");
        }

        [Fact]
        public async Task ConfigFileIsReadInFourFramesAndFb4HInFiveWhenItsTimerIsNewer()
        {
            var his = AppHarness.BinauralPair();
            // his[1] is the right instrument, which pairing treats as the master that is read.
            var right = his[1];
            // 75 bytes: byte 0 is the flags byte asserted below, and bytes 1 to 16 are the 16
            // program name labels (2, 1, 0, 3 and twelve zeros).
            right.ConfigFile = new byte[] { 0x01, 2, 1, 0, 3 }.Concat(new byte[70]).ToArray();
            // Means run from 40 to 54. In 0x35, the high nibble 3 is the count of windy windows
            // and the low nibble 5 is own voice. The bytes 0x12, 0x34 and 0x56 carry classes 1 to
            // 6 in nibble order, as the assertions on the last package show.
            right.Fb4H = Batch(5000, i => new byte[] { (byte)(40 + i), 90, 0x35, 0x12, 0x34, 0x56 });
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);

                // Pairing reads the master's (right) config file.
                var configFile = app.Resolve<IConfigFileManager>().GetConfigFile();
                Assert.True(configFile.Aad);
                Assert.False(configFile.OwnVoiceDetectionTraining);
                Assert.Equal(new byte[] { 2, 1, 0, 3 }.Concat(new byte[12]), configFile.ProgramNameLabels);
                Assert.Equal(new[] { 0, 1, 2, 3 }, Requests(right, 8));

                // A stored last timer of 4999 is older than the batch's 5000, so the read goes
                // ahead.
                app.Resolve<IFb4HDataManager>().SaveFb4HCalculationDetails(new Fb4HCalculationDetails { Date = Today, LastKnownOpTimer = 4999 });
                var packages = await app.Resolve<IDataFetchingService>().ReadFb4HData(app.Resolve<PairedHis>().GetMasterHi());

                // Pairing's config-file requests used command 8, so only this read's five Fb4H
                // frame requests appear under 9.
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Requests(right, 9));
                Assert.Equal(15, packages.Count);
                // The batch timer belongs to the last package, and each earlier package is one
                // minute less: 5000 − 14 = 4986.
                Assert.Equal(Enumerable.Range(4986, 15), packages.Select(p => p.OperationTimeCounter));
                var last = packages.Last();
                Assert.Equal(new[] { 54, 90, 5, 1, 2, 3, 4, 5, 6 },
                    new[] { last.LevelMean, last.LevelMax, last.OwnVoiceRaw, last.Class1Raw, last.Class2Raw, last.Class3Raw, last.Class4Raw, last.Class5Raw, last.Class6Raw });
                // A wind nibble of 3 out of 15 windows gives 0.2.
                Assert.Equal(3 / 15.0, last.Wind, 6);
            }
        }

        [Fact]
        public async Task BatchesOfTheDayBuildAndUpdateItsStatisticsAndAt240MinutesListeningEffortAndCommunicationBar()
        {
            var his = AppHarness.BinauralPair();
            var right = his[1];
            right.ConfigFile = new byte[] { 0x02 }.Concat(new byte[74]).ToArray();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var manager = app.Resolve<IFb4HManager>();
                var data = app.Resolve<IFb4HDataManager>();

                // First batch: 14 minutes at 40 dB and one at 80 dB, maxima up to 74 dB.
                right.Fb4H = Batch(1000, i => Minute(i < 14 ? 40 : 80, 60 + i));
                // StartFb4HOperations reads the batch from the master and folds it into today's
                // details and summary.
                await manager.StartFb4HOperations();

                var details = data.GetFb4HCalculationDetails(Today);
                var summary = data.GetFb4HSummary(Today);
                // The first batch has no earlier timer, so first and last are both 1000. Every
                // package has a wind nibble of 0, so all 15 minutes are windless.
                Assert.Equal(new[] { 1000, 1000, 15 }, new[] { details.FirstKnownOpTimer, details.LastKnownOpTimer, details.WindlessMinutes });
                // Usage counts timer advance between batches, so a single batch adds nothing.
                Assert.Equal(0, summary.UsageTimeCounter);
                Assert.Equal(40, MeanOfThisHalfHour(summary));
                // The day average is (14·40 + 80) / 15 = 42.7, which rounds to 43, while the
                // half-hour mean above stays at 40. The maximum is 60 + 14 = 74. In each check,
                // Low, Moderate and High add up to 100.
                Assert.Equal(new[] { 43, 74, 100, 0, 0 }, new[] { summary.AveragedB, summary.MaximumdB, summary.Low, summary.Moderate, summary.High });
                Assert.False(summary.IsListeningEffortAvailable);
                Assert.Equal(new[] { "fb4h data: 15 packages from Right", "fb4h statistics updated, listening effort new: False" },
                    app.UiEvents.Where(e => e.StartsWith("fb4h")));

                // Later batches: 14 minutes at 60 dB and one at 90 dB; the day reaches 240 minutes with the 16th.
                for (var batch = 2; batch <= 16; batch++)
                {
                    // The timer is 985 + 15·batch: batch 2 gives 1015 and batch 16 gives 1225, so
                    // every batch follows the previous one by exactly 15 minutes.
                    right.Fb4H = Batch(985 + 15 * batch, i => Minute(i < 14 ? 60 : 90, i < 14 ? 70 : 90));
                    await manager.StartFb4HOperations();
                    summary = data.GetFb4HSummary(Today);
                    if (batch == 2)
                    {
                        // 1015 − 1000 = 15 minutes, capped at the minutes elapsed today.
                        Assert.Equal(Math.Min(15, MinutesSinceMidnight), summary.UsageTimeCounter);
                        Assert.Equal(60, MeanOfThisHalfHour(summary));
                        // The day average is (640 + 14·60 + 90) / 30 = 52.3, which rounds to 52.
                        Assert.Equal(new[] { 52, 90, 50, 50, 0 }, new[] { summary.AveragedB, summary.MaximumdB, summary.Low, summary.Moderate, summary.High });
                    }
                    // Batch 15 brings 225 minutes and is not enough. Only batch 16 reaches 240,
                    // and both values stay unavailable until then.
                    Assert.Equal(batch == 16, summary.IsListeningEffortAvailable);
                    Assert.Equal(batch == 16, summary.IsCommunicationBarAvailable);
                }

                // 1225 − 1000 = 225 minutes of usage, capped at the minutes elapsed today.
                Assert.Equal(Math.Min(225, MinutesSinceMidnight), summary.UsageTimeCounter);
                // Speech in noise is 9 of 15 windows; 16 of the 240 levels reach 70 dB: round(50 * (0.6 + 0.0667)).
                Assert.Equal(33, summary.ListeningEffort);
                // Own voice in 5 of 15 windows of every minute.
                Assert.Equal(33, summary.CommunicationBar);
                // Sixteen updates happen, but only the one that first makes listening effort
                // available reports it as new.
                Assert.Equal(1, app.UiEvents.Count(e => e == "fb4h statistics updated, listening effort new: True"));
                Assert.Equal(16, app.UiEvents.Count(e => e == "fb4h data: 15 packages from Right"));
            }
        }

        [Fact]
        public async Task AWindlessBatchAfterAWindyOneInTheSameHalfHourGivesItsMean()
        {
            var his = AppHarness.BinauralPair();
            var right = his[1];
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var manager = app.Resolve<IFb4HManager>();
                var data = app.Resolve<IFb4HDataManager>();

                // Every minute has a wind nibble of 3, so there are no windless levels.
                right.Fb4H = Batch(1000, i => new byte[] { 70, 80, 0x35, 0x09, 0x00, 0x06 });
                await manager.StartFb4HOperations();
                // With no windless minutes at all, the windy means are used for the half hour.
                Assert.Equal(70, MeanOfThisHalfHour(data.GetFb4HSummary(Today)));

                // The half hour's mean prefers the windless levels once there are any.
                right.Fb4H = Batch(1015, i => Minute(40, 60));
                await manager.StartFb4HOperations();
                Assert.Equal(40, MeanOfThisHalfHour(data.GetFb4HSummary(Today)));
            }
        }

        private static int MeanOfThisHalfHour(Fb4HSummary summary)
        {
            // Reads Mean1 to Mean48 by half-hour index. For example, 09:45 is 585 minutes, 585 /
            // 30 = 19, so Mean20 is read.
            return (int)typeof(Fb4HSummary).GetProperty("Mean" + (MinutesSinceMidnight / 30 + 1)).GetValue(summary);
        }

        [Theory]
        [InlineData(15, 600, 0, 0)]     // a gap of one batch is not split
        [InlineData(120, 600, 60, 60)]  // halves go to yesterday and today
        [InlineData(120, 1400, 40, 60)] // yesterday is capped at 1440 minutes
        public async Task TheOvernightTimerGapIsSplitBetweenYesterdayAndToday(int gap, int yesterdayUsage, int yesterdayGain, int todayShare)
        {
            var his = AppHarness.BinauralPair();
            var right = his[1];
            // The instrument's timer is gap minutes past yesterday's last known timer of 20000.
            right.Fb4H = Batch(20000 + gap, i => Minute(50, 60));
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var data = app.Resolve<IFb4HDataManager>();
                var yesterday = DateTime.Now.AddDays(-1).ToString(Fb4HManager.DateFormat);
                // Yesterday's first timer is set so that its span equals yesterdayUsage.
                data.SaveFb4HCalculationDetails(new Fb4HCalculationDetails { Date = yesterday, FirstKnownOpTimer = 20000 - yesterdayUsage, LastKnownOpTimer = 20000 });
                data.SaveFb4HSummary(new Fb4HSummary { Date = yesterday, UsageTimeCounter = yesterdayUsage });

                await app.Resolve<IFb4HManager>().StartFb4HOperations();

                // Yesterday's share of the gap: with a 120-minute gap, half is 60, but at 1400
                // minutes used only 1440 − 1400 = 40 fits.
                Assert.Equal(yesterdayGain, data.GetFb4HCalculationDetails(yesterday).NextDayOpTimerGap);
                Assert.Equal(yesterdayUsage + yesterdayGain, data.GetFb4HSummary(yesterday).UsageTimeCounter);
                // Today's share cannot exceed the minutes elapsed since midnight.
                var expectedToday = Math.Min(todayShare, MinutesSinceMidnight);
                Assert.Equal(expectedToday, data.GetFb4HCalculationDetails(Today).PreviousDayOpTimerGap);
                Assert.Equal(expectedToday, data.GetFb4HSummary(Today).UsageTimeCounter);
            }
        }

        [Fact]
        public async Task AnEmptyConfigFileNotificationFailsTheRead()
        {
            var his = AppHarness.BinauralPair();
            var right = his[1];
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                right.ConfigFile = null; // the instrument no longer answers frame requests itself

                var read = app.Resolve<IDataFetchingService>().ReadConfigFile(app.Resolve<PairedHis>().GetMasterHi());
                // Pairing already made four command-8 requests, so a fifth means this read has
                // sent its first request.
                await AppHarness.WaitFor(() => Requests(right, 8).Count == 5);
                // An empty notification on the config characteristic is the reply being tested.
                right.SetCharacteristic(HiService, ConfigChar, new byte[0]);

                await Within5s(read);
                var exception = await Assert.ThrowsAsync<DataFetchingException>(() => read);
                // The failure surfaces as a DataFetchingException that wraps another
                // DataFetchingException.
                Assert.IsType<DataFetchingException>(exception.InnerException);
            }
        }

        [Fact]
        public async Task Fb4HFramesOutOfOrderOrWithAnOldTimerAreIgnored()
        {
            var his = AppHarness.BinauralPair();
            var right = his[1];
            // The timer is 3001 and the means run from 30 to 44, so the result shows which frames
            // were kept.
            var file = Batch(3001, i => Minute(30 + i, 70));
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                // 3001 is newer than the stored 3000, so this batch is accepted once it is
                // complete.
                app.Resolve<IFb4HDataManager>().SaveFb4HCalculationDetails(new Fb4HCalculationDetails { Date = Today, LastKnownOpTimer = 3000 });

                var read = app.Resolve<IDataFetchingService>().ReadFb4HData(app.Resolve<PairedHis>().GetMasterHi());
                // Frames are pushed only after the app has asked for the first one.
                await AppHarness.WaitFor(() => Requests(right, 9).Count == 1);
                // Frame 1 arrives before frame 0 and is filled with 0xEE. The means asserted below
                // show it was not kept.
                right.SetCharacteristic(HiService, Fb4HChar, Frame(Enumerable.Repeat((byte)0xEE, 93).ToArray(), 1));
                for (var frame = 0; frame < 4; frame++)
                {
                    right.SetCharacteristic(HiService, Fb4HChar, Frame(file, frame));
                }
                // Frame 4 carries the timer bytes, and this one says 3000, which is not newer than
                // the stored timer, so it must not complete the read.
                right.SetCharacteristic(HiService, Fb4HChar, Frame(Batch(3000, i => Minute(99, 99)), 4));
                // Waits until the simulator has delivered every notification, so the not-completed
                // check is meaningful.
                await SimulatedRadio.WhenIdle();
                Assert.False(read.IsCompleted);

                // The matching frame 4 with timer 3001 completes the batch.
                right.SetCharacteristic(HiService, Fb4HChar, Frame(file, 4));
                await Within5s(read);
                var packages = await read;
                Assert.Equal(Enumerable.Range(30, 15), packages.Select(p => p.LevelMean));
                Assert.Equal(3001, packages.Last().OperationTimeCounter);
            }
        }
    }
}
