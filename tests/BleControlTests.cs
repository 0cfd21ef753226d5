/*
 * Exercises the BLE control layer against simulated hearing instruments: each test builds an
 * AppHarness over the instruments, pairs, then resolves services and drives them. Results are
 * checked in three places: the frames written to each instrument, the values kept by command
 * persistence, and the text lines the UI records in app.UiEvents. Most tests pair before sending
 * commands, so frames and UI lines from pairing are already present. Tests therefore first note a
 * baseline count and compare against it afterwards. ControlFrames, CommandEvents and UiEvents
 * narrow those records to what an assertion needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.DeviceAccess;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using Foundation.Core.BusinessLayer.CommandProcessor;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Simulation;
using Xunit;

namespace HearingRemote.Tests
{
    /// <summary>
    /// Jobs 9, 11, 12 and 13 (scan, control commands, OBLE volume, battery) and IBleDeviceAccess.Pair.
    /// </summary>
    public class BleControlTests
    {
        private const string ObleVolume = "8B820C6D-0F0C-40BB-B422-3770FA72A864";

        [Fact]
        public async Task ScanKeepsOnlyAdvertisersWithTheCompanyIdAndHiUuidUnlessAScanDurationIsGiven()
        {
            // his[0] is the left instrument and his[1] the right, as the names asserted below and
            // the per-side checks in later tests show.
            var his = AppHarness.BinauralPair();
            // The right instrument sends its UUID record before its company record.
            var records = his[1].AdvertisementRecords.Reverse().ToList();
            his[1].AdvertisementRecords.Clear();
            records.ForEach(his[1].AdvertisementRecords.Add);
            // Only record 0 is replaced, so this advertiser keeps the HI UUID record but loses the
            // company record.
            var otherCompany = new SimulatedHearingInstrument("Other company", "00:1A:7D:00:00:03", 0, "", "");
            otherCompany.AdvertisementRecords[0] = new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 0x4C, 0x00 });
            // This advertiser keeps the company record while record 1 gets a random 128-bit UUID
            // written in big-endian byte order, so each extra advertiser fails exactly one of the
            // two filters.
            var otherUuid = new SimulatedHearingInstrument("Other UUID", "00:1A:7D:00:00:04", 0, "", "");
            otherUuid.AdvertisementRecords[1] = new AdvertisementRecord(AdvertisementRecordType.UuidsIncomplete128Bit, Guid.NewGuid().ToByteArray(true));

            using (var app = new AppHarness(his[0], his[1], otherCompany, otherUuid))
            {
                var adapter = app.Resolve<IBleAdapter>();

                // Passing a scan duration drops the filter, so all four advertisers come back.
                var all = await adapter.GetDevices(hiScanDuration: 300);
                // Ordinal sorting puts "Other UUID" before "Other company" because 'U' (0x55)
                // sorts below 'c' (0x63).
                Assert.Equal(new[] { "HI Left", "HI Right", "Other UUID", "Other company" }, all.Select(d => d.Name).OrderBy(n => n, StringComparer.Ordinal));

                // The scan keeps the duration given last, so this filtered scan is short too.
                var found = await adapter.GetDevices();
                // Both non-matching advertisers are dropped, even though the right instrument's
                // records arrive in the reversed order.
                Assert.Equal(new[] { "HI Left", "HI Right" }, found.Select(d => d.Name).OrderBy(n => n));

                // A later scan leaves the lists of earlier scans as they were.
                await adapter.GetDevices();
                // Counts of 4 and 2 show each scan returns a new list instead of refilling a
                // shared one.
                Assert.Equal(4, all.Count);
                Assert.Equal(2, found.Count);
            }
        }

        [Fact]
        public async Task VolumeReachesBothSidesOrOneSideAsItsFrameIsPersistedAndAnActiveProgramInfoReadFollows()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                Assert.Equal(EnumBlePairingStatus.PairingSuccess, await app.PairAsync(his));
                // Different program numbers per side (3 and 4) let the assertions at the end tell
                // the two sides' reads apart.
                his[0].SetCharacteristic(Services.TaltalinHi, ActiveProgramInfoManager.CharacteristicUuid, new byte[] { 3 });
                his[1].SetCharacteristic(Services.TaltalinHi, ActiveProgramInfoManager.CharacteristicUuid, new byte[] { 4 });
                // Pairing may already have written control frames, so later counts are measured
                // from these baselines.
                var left = ControlFrames(his[0]).Count;
                var right = ControlFrames(his[1]).Count;
                var access = app.Resolve<IBleDeviceAccess>();

                // With no ear side given, one frame goes to each instrument.
                access.SendVolumeCommand(5);

                // Volume classifier 0x10, control trigger 0x40 | command id 3, volume-change sound bit, level 20 - 5.
                await AppHarness.WaitFor(() => ControlFrames(his[0]).Count == left + 1 && ControlFrames(his[1]).Count == right + 1);
                // Traced: level byte 20 - 5 = 15 = 0x0F.
                Assert.Equal(new byte[] { 0x10, 0x43, 0x80, 0x00, 0x0F }, ControlFrames(his[0]).Last());
                Assert.Equal(new byte[] { 0x10, 0x43, 0x80, 0x00, 0x0F }, ControlFrames(his[1]).Last());

                // Only the right side is addressed; the left count must stay at left + 1.
                access.SendVolumeCommand(7, EnumEarSide.Right);

                await AppHarness.WaitFor(() => ControlFrames(his[1]).Count == right + 2);
                // Traced: 20 - 7 = 13 = 0x0D.
                Assert.Equal(new byte[] { 0x10, 0x43, 0x80, 0x00, 0x0D }, ControlFrames(his[1]).Last());
                Assert.Equal(left + 1, ControlFrames(his[0]).Count);
                // Cast to the concrete class because GetValue is read from it rather than from the
                // interface.
                var persistence = (CommandPersistence)app.Resolve<ICommandPersistence>();
                // A both-sides volume is kept under "Volume" and a right-only one under
                // "Volume_Right", so neither overwrites the other.
                Assert.Equal((byte)5, persistence.GetValue("Volume"));
                Assert.Equal((byte)7, persistence.GetValue("Volume_Right"));
                // One Success line per SendVolumeCommand call, not per side.
                await AppHarness.WaitFor(() => UiEvents(app).Count(e => e == "command Volume: Success") == 2);

                var programInfo = app.Resolve<IActiveProgramInfoManager>();
                // The count reaches 2 only once both sides' active-program reads after the control
                // writes have arrived.
                await AppHarness.WaitFor(() => programInfo.GetLatestActiveProgramInfo().Count == 2);
                var latest = programInfo.GetLatestActiveProgramInfo();
                Assert.Equal(3, latest[EnumEarSide.Left].UserControl.CurrentProgram);
                Assert.Equal(4, latest[EnumEarSide.Right].UserControl.CurrentProgram);
            }
        }

        [Fact]
        public async Task AWriteThatThrowsIsReportedToTheCommandCallbacksAsABluetoothError()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                // The left control characteristic is declared again with the "R" argument, so the
                // volume write to it throws.
                his[0].SetCharacteristic(Services.TaltalinHi, TaltalinHiService.AdvancedControlCommand, new byte[0], "R");
                // Pairing has already added UI lines; only those after this index are examined.
                var seen = UiEvents(app).Count;

                app.Resolve<IBleDeviceAccess>().SendVolumeCommand(5);

                await AppHarness.WaitFor(() => CommandEvents(app, seen).Count == 2);
                // The error is reported before the command's final Failure, in this order.
                Assert.Equal(new[] { "command Volume: BluetoothErrorOccured", "command Volume: Failure" }, CommandEvents(app, seen));

                // With no command callback registered, the error still ends in a failed command.
                var container = AutofacContainer.IoCContainer;
                var parts = (app.Resolve<IBleAdapter>(), app.Resolve<CommandFactory>(), app.Resolve<PairedHis>(),
                    app.Resolve<IActiveProgramInfoManager>(), app.Resolve<ILogger>(), app.Resolve<IAppCenterTracker>());
                // BleCommandManager is constructed while the global container is empty, so it gets
                // nothing from it. The container is restored at once so the harness keeps working
                // and disposes normally.
                AutofacContainer.IoCContainer = new ContainerBuilder().Build();
                var manager = new BleCommandManager(parts.Item1, parts.Item2, parts.Item3, parts.Item4, parts.Item5, parts.Item6);
                AutofacContainer.IoCContainer = container;
                // The left control characteristic still throws, so ExecuteCommand returns false.
                Assert.False(await manager.ExecuteCommand(new Command(EnumCommand.Volume, (byte)5)));
            }
        }

        [Fact]
        public async Task CommandsWithoutAFrameAreRejectedWithoutTouchingADevice()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                // The written-frame total across both sides is the baseline that must not move.
                var written = his[0].WrittenFrames.Count + his[1].WrittenFrames.Count;
                var seen = UiEvents(app).Count;
                var access = app.Resolve<IBleDeviceAccess>();

                // Neither call has a frame to send with these arguments, so each ends in a Failure
                // line in call order.
                access.SendWakeupCommand(1, EnumEarSide.Left);
                access.SendBatteryStatusCommand(0, EnumEarSide.Right);

                await AppHarness.WaitFor(() => CommandEvents(app, seen).Count == 2);
                Assert.Equal(new[] { "command WakeForcedOn: Failure", "command VibrateOnGetBatteryStatus: Failure" }, CommandEvents(app, seen));
                // WhenIdle lets any queued write land before the totals are compared, so a late
                // write cannot slip past the assertion.
                await SimulatedRadio.WhenIdle();
                Assert.Equal(written, his[0].WrittenFrames.Count + his[1].WrittenFrames.Count);
            }
        }

        [Fact]
        public async Task PairRepairsTheStoredInstrumentsAndFailsWhenNoneAreStored()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                foreach (var hi in his)
                {
                    // Both instruments are bonded at the OS level, but nothing is stored as paired
                    // yet.
                    hi.NativeDevice.SetBondState(Bond.Bonded);
                }
                // With no stored instruments, Pair returns AndroidConnectionSocketNotCreated
                // despite the bonds.
                Assert.Equal(EnumBlePairingStatus.AndroidConnectionSocketNotCreated, await app.Resolve<IBleDeviceAccess>().Pair());
                Assert.Equal(EnumBlePairingStatus.PairingSuccess, await app.PairAsync(his));

                // Start runs after PairAsync has stored the instruments, so the following Pair
                // works from the stored left and right.
                app.Start();

                Assert.Equal(EnumBlePairingStatus.PairingSuccess, await app.Resolve<IBleDeviceAccess>().Pair());
                var paired = app.Resolve<PairedHis>();
                Assert.Equal(his[0].Id, paired.LeftHi.Id);
                Assert.Equal(his[1].Id, paired.RightHi.Id);
            }
        }

        [Fact]
        public async Task ObleSliderComesFromBothSidesAndNotificationsUpdateIt()
        {
            var his = AppHarness.BinauralPair();
            // Values are set before the harness is built so pairing already sees them. The first
            // byte is the step and the second the unmuted flag, as the assertions below show.
            his[0].SetCharacteristic(Services.TaltalinHi, ObleVolume, new byte[] { 6, 1 });
            his[1].SetCharacteristic(Services.TaltalinHi, ObleVolume, new byte[] { 9, 1 });
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var oble = app.Resolve<IObleVolumeManager>();

                // Mean step (6 + 9) / 2 = 7, plus one as unmuted.
                Assert.Equal(8, await oble.ReadObleVolume());

                // 12 is written as step 12 - 1 = 11 with flag 1, to both sides, as the following
                // assertions check.
                oble.SendObleVolumeCommand(12);

                await AppHarness.WaitFor(() => oble.GetLatestObleVolume() == 12);
                Assert.Equal(new byte[] { 11, 1 }, his[0].GetValue(ObleVolume));
                Assert.Equal(new byte[] { 11, 1 }, his[1].GetValue(ObleVolume));
                // The UI line carries the characteristic UUID in lower case.
                await AppHarness.WaitFor(() => UiEvents(app).Contains("notification " + ObleVolume.ToLowerInvariant() + ": 12"));
            }
        }

        [Fact]
        public async Task BatteryLevelsPerSideAndANotificationUpdatesThem()
        {
            var his = AppHarness.BinauralPair(leftBattery: 80, rightBattery: 65);
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var battery = app.Resolve<IBatteryStatusManager>();

                var levels = await battery.ReadBatteryStatus();
                Assert.Equal(80, levels[EnumEarSide.Left]);
                Assert.Equal(65, levels[EnumEarSide.Right]);

                // A left battery change is pushed as a notification; the right value must stay 65.
                his[0].SetBattery(15);

                await AppHarness.WaitFor(() => battery.GetLatestBatteryStatus()[EnumEarSide.Left] == 15);
                Assert.Equal(65, battery.GetLatestBatteryStatus()[EnumEarSide.Right]);
                await AppHarness.WaitFor(() => UiEvents(app).Contains("notification 00002a19-0000-1000-8000-00805f9b34fb: Left=15, Right=65"));
            }
        }

        private static List<byte[]> ControlFrames(SimulatedHearingInstrument hi)
        {
            // Keeps only writes to the advanced control characteristic, in write order, so pairing
            // or other writes do not shift Last() or counts.
            return hi.WrittenFrames.Where(f => f.CharacteristicUuid == TaltalinHiService.AdvancedControlCommand).Select(f => f.Data).ToList();
        }

        /// <summary>The command outcomes the UI heard after its first lines (pairing's own frame requests).</summary>
        private static List<string> CommandEvents(AppHarness app, int skip)
        {
            // skip is a count of lines taken before the action under test; lines after it that are
            // not command outcomes are dropped.
            return UiEvents(app).Skip(skip).Where(e => e.StartsWith("command ")).ToList();
        }

        /// <summary>A copy of the UI lines; the UI adds to them from the radio's thread.</summary>
        private static List<string> UiEvents(AppHarness app)
        {
            // The copy is made under the same lock the UI takes, so callers can count and filter
            // it while WaitFor polls without holding that lock.
            lock (app.UiEvents)
            {
                return app.UiEvents.ToList();
            }
        }
    }
}
