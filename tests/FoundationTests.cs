/*
 * Tests the route from a Command to the Bluetooth LE layer, and the settings kept in the database.
 * A factory turns each Command constructor form into a frame and a target side. The processor
 * writes frames to a paired binaural set and reports each outcome as a UI event. Settings written
 * through the configuration manager are read back after the harness starts again, and the version
 * check compares a served version string with the installed one. Each test disposes its own
 * AppHarness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using BluetoothLE.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.CommandProcessor;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Manager;
using VersionBackend;
using Xunit;

namespace HearingRemote.Tests
{
    public class FoundationTests
    {
        // One Command constructor form per name, built as its senders build it.
        private static Command Build(string form)
        {
            // Unknown names, including "no frame", fall to the default branch, which builds
            // WakeForcedOn in the value, side, type order.
            switch (form)
            {
                case "type": return new Command(EnumCommand.CmdRfOff);
                case "type,value": return new Command(EnumCommand.CmdVolume, 5);
                case "id,type": return new Command(7, EnumCommand.CmdSlnf);
                case "type,value,side": return new Command(EnumCommand.CmdTinnitusVolume, 3, EnumEarSide.Left);
                case "type,value,indicator": return new Command(EnumCommand.CmdProgram, 2, SoundIndicator.Off);
                case "type,value,mode": return new Command(EnumCommand.AutoAdjustSensitivity, 2, EnumAppMode.DataCollection);
                case "type,value,mute": return new Command(EnumCommand.CmdObleVolume, 9, EnumObleMuteState.Unmuted);
                case "type,value1,value2": return new Command(EnumCommand.CmdEnableSound, 2, 1);
                case "type,value,side,mode": return new Command(EnumCommand.CmdAcousticPairing, 5, EnumEarSide.Right, EnumAppMode.Acoustic);
                case "type,bond,handle,side": return new Command(EnumCommand.CmdBondedDevices, 1, 4, EnumEarSide.Left);
                case "type,bands,side":
                    var bands = new Dictionary<EnumFourBandEqualizer, int>
                        { [EnumFourBandEqualizer.Low] = 1, [EnumFourBandEqualizer.MidLow] = 2, [EnumFourBandEqualizer.MidHi] = 3, [EnumFourBandEqualizer.Hi] = 4 };
                    return new Command(EnumCommand.CmdFourBandEq, bands, EnumEarSide.Right);
                case "value,side,type": return new Command(6, EnumEarSide.Right, EnumCommand.CmdVolume);
                default: return new Command(1, EnumEarSide.Left, EnumCommand.WakeForcedOn);
            }
        }

        /// <summary>
        /// Each row pairs a form with the frame expected as BitConverter.ToString text (uppercase
        /// byte pairs joined by dashes) and the side the BLE command targets. A null frame means
        /// the factory returns no command for that form.
        /// </summary>
        [Theory]
        [InlineData("type", "0A-0B-00-00-00", EnumEarSide.None)]
        [InlineData("type,value", "10-43-80-00-0F", EnumEarSide.None)] // both ears: volume 20 - 5
        [InlineData("id,type", "0C-47-80-00-00", EnumEarSide.None)]
        [InlineData("type,value,side", "11-45-80-00-0C", EnumEarSide.Left)] // tinnitus 15 - 3, one ear
        [InlineData("type,value,indicator", "0F-43-00-00-02", EnumEarSide.None)]
        [InlineData("type,value,mode", "01-41-80-00-02", EnumEarSide.None)]
        [InlineData("type,value,mute", "09-01", EnumEarSide.None)]
        [InlineData("type,value1,value2", "0E-A6-00-00-05", EnumEarSide.None)] // sound 2 << 1 | enable 1
        [InlineData("type,value,side,mode", "02-41-80-00-05", EnumEarSide.None)]
        [InlineData("type,bond,handle,side", "01-04", EnumEarSide.Left)]
        [InlineData("type,bands,side", "05-41-82-0C-41", EnumEarSide.Right)]
        [InlineData("value,side,type", "10-43-80-00-0E", EnumEarSide.Right)]
        [InlineData("no frame", null, EnumEarSide.None)]
        public void CommandFactoryReadsEachConstructorArgument(string form, string frame, EnumEarSide bleSide)
        {
            // GetCommand can return null, so both asserts below map a null result to a comparable
            // value instead of dereferencing it.
            var bleCommand = new CommandFactory().GetCommand(Build(form));

            Assert.Equal(frame, bleCommand == null ? null : BitConverter.ToString(bleCommand.GetCommandString()));
            // A missing BLE command counts as EnumEarSide.None, so the "no frame" row still checks
            // the side.
            Assert.Equal(bleSide, bleCommand?.HiSide ?? EnumEarSide.None);
        }

        [Fact]
        public async Task CommandProcessorHandsCommandsToTheBluetoothLayerAndReportsTheOutcome()
        {
            // BinauralPair supplies two instruments, and later asserts expect a frame on each of
            // them.
            var instruments = AppHarness.BinauralPair();
            using (var app = new AppHarness(instruments))
            {
                await app.PairAsync(instruments);
                var processor = app.Resolve<ICommandProcessor>();
                // Frame and UI event counts are taken after pairing, so anything written or
                // reported during pairing is excluded from the checks below.
                var written = instruments.Sum(i => i.WrittenFrames.Count);
                var seen = app.UiEvents.Count;

                // WakeForcedOn is the form the factory turns into no frame, so Process reports
                // false and the next line confirms nothing was written.
                Assert.False(await processor.Process(new Command(1, EnumEarSide.Left, EnumCommand.WakeForcedOn)));
                Assert.Equal(written, instruments.Sum(i => i.WrittenFrames.Count));
                Assert.True(await processor.Process(new Command(EnumCommand.CmdVolume, 5)));

                // A volume command built without a side reaches both instruments, each getting the
                // same frame the factory theory expects for "type,value".
                Assert.All(instruments, i => Assert.Equal("10-43-80-00-0F", BitConverter.ToString(i.WrittenFrames.Last().Data)));
                var outcomes = app.UiEvents.Skip(seen).Where(e => e.StartsWith("command ")).ToList();
                // One outcome event per Process call, in call order, with the failure listed
                // before the success.
                Assert.Equal(new[] { "command WakeForcedOn: Failure", "command Volume: Success" }, outcomes);
            }
        }

        [Fact]
        public void SettingsSurviveANewConnectionToTheSameDatabaseFile()
        {
            using (var app = new AppHarness())
            {
                var settings = app.Resolve<IFoundationConfigurationManager>();
                settings.RfAddressLeft = "00:1A:7D:00:00:01";
                // Writing "x" and then null checks that a null replaces a stored value rather than
                // leaving the old one in place.
                settings.RfAddressRight = "x";
                settings.RfAddressRight = null;
                settings.PairedHiSide = EnumEarSide.Right;
                settings.IsBinuaralPairing = true;
                settings.AppMode = EnumAppMode.Rf;
                settings.Language = EnumLanguage.Chinese_Traditional;
                settings.RateTheAppState = EnumRateTheAppState.Declined;
                // The ampersand and single quotes check that the URL round-trips through the
                // database unchanged.
                settings.VersionCheckUrl = "http://127.0.0.1/v?a=1&b='2'";

                // Start runs the launch path again on the same database file, which is what the
                // reads below depend on.
                app.Start();

                // The manager is resolved again so the values come from the restarted app, not
                // from the instance written above.
                settings = app.Resolve<IFoundationConfigurationManager>();
                Assert.Equal("00:1A:7D:00:00:01", settings.RfAddressLeft);
                Assert.Null(settings.RfAddressRight);
                Assert.Equal(EnumEarSide.Right, settings.PairedHiSide);
                Assert.True(settings.IsBinuaralPairing);
                Assert.Equal(EnumAppMode.Rf, settings.AppMode);
                Assert.Equal(EnumLanguage.Chinese_Traditional, settings.Language);
                Assert.Equal(EnumRateTheAppState.Declined, settings.RateTheAppState);
                Assert.Equal("http://127.0.0.1/v?a=1&b='2'", settings.VersionCheckUrl);
            }
        }

        /// <summary>
        /// The "1.10.0" row shows parts compare as numbers, not text. The "1.2.9\n" row expects
        /// UpToDate, so a trailing newline and the installed fourth part do not make the published
        /// version newer. Unparsable text or no URL gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("1.3.0", "1.2.9.77", EnumAppVersionStatus.UpdateAvailable)]
        [InlineData("1.2.9\n", "1.2.9.77", EnumAppVersionStatus.UpToDate)]
        [InlineData("1.10.0", "1.9.0", EnumAppVersionStatus.UpdateAvailable)]
        [InlineData("not found", "1.0.0", EnumAppVersionStatus.Unknown)]
        [InlineData(null, "1.0.0", EnumAppVersionStatus.Unknown)]
        public async Task VersionCheckComparesThePublishedWithTheInstalledVersion(string published, string installed, EnumAppVersionStatus expected)
        {
            // For the null row the server serves an empty string, but the URL is set to null
            // below, so the server is never used.
            using (var server = new VersionServer(published ?? ""))
            using (var app = new AppHarness())
            try
            {
                // VersionName is static and shared by all tests, so the finally block resets it to
                // "1.0.0" even if an assert fails.
                AndroidHost.VersionName = installed;
                var settings = app.Resolve<IFoundationConfigurationManager>();
                settings.VersionCheckUrl = published == null ? null : server.Url.ToString();

                Assert.Equal(expected, await app.Resolve<IVersionCheckManager>().GetAppVersionStatus(true));
                // The status returned is also stored on the settings manager, and both must match.
                Assert.Equal(expected, settings.AppVersionStatus);
            }
            finally
            {
                AndroidHost.VersionName = "1.0.0";
            }
        }
    }
}
