/*
 * Exercises the Android side: discovery and pairing, the connection manager's fallback to acoustic
 * mode and its ways back to RF mode, the alarm service, activity-based AAD frames and the location
 * status client. Each test runs an AppHarness over simulated instruments. AndroidHost lets tests
 * set the clock, alarms, SDK level, activity reports, Play Services and location state. Connection
 * outcomes are read from "connection: ..." lines in app.UiEvents and from configuration.AppMode.
 * Several tests wait first for those lines with WaitFor and then use fixed delays to show that
 * nothing more happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Host;
using BluetoothLE.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.DeviceAccess;
using BluetoothLE.Core.BusinessLayer.Manager;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using BluetoothLE.Core.BusinessLayer.Utilities;
using BluetoothLE.Droid.ApplicationLayer.Manager;
using BluetoothLE.Droid.ApplicationLayer.Uitilities;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Plugin.BLE;
using Plugin.BLE.Simulation;
using Xunit;

namespace HearingRemote.Tests
{
    public class DroidBleTests
    {
        /// <summary>
        /// One minute in milliseconds, the unit AndroidHost.AdvanceClock takes.
        /// </summary>
        private const long Minute = 60 * 1000;

        [Fact]
        public async Task DiscoveryCombinesPartnersIntoOneEntryAndPairingBondsConnectsAndStoresThem()
        {
            var his = AppHarness.BinauralPair();
            // A third instrument that is not part of the pair, to show it stays a separate entry.
            var solo = new SimulatedHearingInstrument("HI Solo", "00:1A:7D:00:00:03", 1, "HI-2001", "");
            using (var app = new AppHarness(his.Append(solo).ToArray()))
            {
                var pairing = app.Resolve<IAndroidPairingManager>();

                var discovered = await pairing.GetDiscoveredDevices();

                // Three instruments give two entries: the two partners merged into one entry, plus
                // the solo instrument.
                Assert.Equal(2, discovered.Count);
                var pair = Assert.Single(discovered, d => d.Guids.Count == 2);
                // The merged entry reports UnsupportedBimodal as its ear side, as asserted.
                Assert.Equal(EnumEarSide.UnsupportedBimodal, pair.EarSide);
                Assert.Equal(his.Select(hi => hi.Id.ToString()).OrderBy(g => g), pair.Guids.OrderBy(g => g));
                Assert.True(Assert.Single(discovered, d => d.Guids.Count == 1).IsUnilateral);

                // Pair takes the entry's index in the discovered list.
                Assert.Equal(EnumBlePairingStatus.PairingSuccess, await pairing.Pair(discovered.IndexOf(pair)));

                // Only the chosen entry's instruments are bonded; the solo instrument stays
                // unbonded.
                Assert.All(his, hi => Assert.Equal(Bond.Bonded, hi.NativeDevice.BondState));
                Assert.Equal(Bond.None, solo.NativeDevice.BondState);
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                // The left address is stored as the string form of the left instrument's Id.
                Assert.Equal(his[0].Id.ToString(), configuration.RfAddressLeft);
                Assert.True(configuration.IsHiInRfState);
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
                Assert.Equal(his[0].Id, app.Resolve<PairedHis>().LeftHi.Id);
                // Pairing also reads and stores the config file.
                Assert.NotNull(app.Resolve<IConfigFileManager>().GetConfigFile());
                // A right-side battery change reaching the UI shows notifications are subscribed
                // once pairing returns.
                his[1].SetBattery(42);
                await AppHarness.WaitFor(() => Ui(app, line => line.Contains("Right=42")));
            }
        }

        [Fact]
        public async Task DevicesToBeConnectedFollowTheStoredSidesAndTheBinauralSetting()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var pairing = app.Resolve<IAndroidPairingManager>();
                var configuration = app.Resolve<IFoundationConfigurationManager>();

                // Both stored sides are returned while binaural pairing is set.
                Assert.Equal(2, pairing.GetDevicesToBeConnected().Count);
                Assert.Equal(his[1].Id, Assert.Single(pairing.GetDevicesToBeConnected(EnumEarSide.Right)).Id);

                // With binaural pairing off, the no-side call returns null, but asking for one
                // side still returns it.
                configuration.IsBinuaralPairing = false;
                Assert.Null(pairing.GetDevicesToBeConnected());
                Assert.Equal(his[0].Id, Assert.Single(pairing.GetDevicesToBeConnected(EnumEarSide.Left)).Id);

                configuration.IsBinuaralPairing = true;
                // The right side is unbonded and out of range, so only the left remains in the
                // list.
                his[1].NativeDevice.SetBondState(Bond.None);
                his[1].InRange = false;
                Assert.Equal(his[0].Id, Assert.Single(pairing.GetDevicesToBeConnected()).Id);
            }
        }

        [Fact]
        public async Task RepairPairsTheStoredInstrumentsAgainAndUnpairForgetsThem()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                app.Start();
                var pairing = app.Resolve<IAndroidPairingManager>();
                var paired = app.Resolve<PairedHis>();
                var configuration = app.Resolve<IFoundationConfigurationManager>();

                // Repair is called twice to show that repeating it on an already paired, started
                // app still succeeds.
                Assert.Equal(EnumBlePairingStatus.PairingSuccess, await pairing.Repair());
                Assert.Equal(his[1].Id, paired.RightHi.Id);
                Assert.Equal(EnumBlePairingStatus.PairingSuccess, await pairing.Repair());

                // With acoustic pairing done, Unpair leaves the app in acoustic mode, as asserted
                // below.
                configuration.IsAcousticPairingDone = true;
                await pairing.Unpair();

                // Unpair clears the paired instruments, the stored address and side, and the
                // devices to connect.
                Assert.Null(paired.LeftHi);
                Assert.Null(configuration.RfAddressLeft);
                Assert.Equal(EnumEarSide.None, configuration.PairedHiSide);
                Assert.Equal(EnumAppMode.Acoustic, configuration.AppMode);
                Assert.Null(pairing.GetDevicesToBeConnected());
                // After Unpair, Repair fails the same way Pair does when nothing is stored.
                Assert.Equal(EnumBlePairingStatus.AndroidConnectionSocketNotCreated, await pairing.Repair());
            }
        }

        [Fact]
        public async Task LosingOneSideDropsBothFallsBackToAcousticAndItsReturnRePairs()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                var configuration = await PairWithUpkeep(app, his);
                var disconnected = new List<Guid>();
                // Disconnect events arrive from the radio's thread, so the list is only touched
                // under its lock.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += (s, e) => { lock (disconnected) disconnected.Add(e.Device.Id); };

                // Only the left goes out of range; the right is still reachable.
                his[0].InRange = false;

                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: LeftHiDisconnected"));
                // The right is disconnected too, although it stayed in range.
                await AppHarness.WaitFor(() => { lock (disconnected) return disconnected.Contains(his[1].Id); });
                Assert.True(Ui(app, line => line == "connection: AcousticModeFallback"));
                Assert.Equal(EnumAppMode.Acoustic, configuration.AppMode);
                // No RfModeConnected line may appear while the left is away.
                Assert.False(Ui(app, line => line == "connection: RfModeConnected"));

                // The left's return alone is enough to re-pair and reach RF mode.
                his[0].InRange = true;

                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: RfModeConnected"));
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
            }
        }

        [Fact]
        public async Task BluetoothOffFallsBackToAcousticAndBluetoothOnReconnectsAndRePairs()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                var configuration = await PairWithUpkeep(app, his);

                // Turning Bluetooth off drops both links at once; the app must fall back as it
                // does when a side is lost.
                SimulatedRadio.SetBluetooth(false);
                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: AcousticModeFallback"));
                Assert.Equal(EnumAppMode.Acoustic, configuration.AppMode);

                SimulatedRadio.SetBluetooth(true);
                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: RfModeConnected"));
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
            }
        }

        [Fact]
        public async Task ConnectionChangesRegisteredWhileBluetoothIsOffAreHeardOnceItIsOn()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                SimulatedRadio.SetBluetooth(false);
                // WhenIdle lets the off state settle before the stored state and the registration
                // below.
                await SimulatedRadio.WhenIdle();
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                // Acoustic mode with IsHiInRfState set is stored the way a fallback from RF leaves
                // it.
                configuration.AppMode = EnumAppMode.Acoustic;
                configuration.IsHiInRfState = true;
                // Registering while Bluetooth is off must still take effect once it comes on.
                app.Resolve<IBleConnectionManager>().RegisterConnectionChanges(null, true);

                SimulatedRadio.SetBluetooth(true);

                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: RfModeConnected"));
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
            }
        }

        [Fact]
        public async Task APairingRetryEndedByAnotherPathReachingRfModeKeepsRfMode()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                var configuration = await PairWithUpkeep(app, his);
                // The right instrument now reports the left ear too, so re-pairing fails.
                his[1].SetCharacteristic("8B82AA06-0F0C-40BB-B422-3770FA72A864", "8B8246C8-0F0C-40BB-B422-3770FA72A864", new byte[] { 0 });
                // The left's loss causes a fallback; its return starts re-pairing, which the
                // changed right-side value makes fail.
                his[0].InRange = false;
                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: AcousticModeFallback"));
                his[0].InRange = true;
                // Two failure lines show the retry is repeating rather than failing once.
                await AppHarness.WaitFor(() => { lock (app.UiEvents) return app.UiEvents.Count(line => line == "connection: OnHiReConnectionFailed") >= 2; });

                // This stands for another path reaching RF mode while the retry is still running.
                configuration.AppMode = EnumAppMode.Rf;
                // The delay gives any pending retry time to run; it must not set acoustic mode
                // again.
                await Task.Delay(2000);

                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
            }
        }

        [Fact]
        public async Task BluetoothOnAfterARestartWithTheInstrumentsAwayRetriesOnTheTimerUntilTheyReturn()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                // Stored as after a fallback to acoustic mode; the new process has not called ReconnectHis.
                await app.PairAsync(his);
                app.Resolve<IFoundationConfigurationManager>().AppMode = EnumAppMode.Acoustic;
                app.Resolve<IFoundationConfigurationManager>().IsHiInRfState = true;
                // Both instruments are away before Start, so no connection can succeed yet.
                Array.ForEach(his, hi => hi.InRange = false);
                // Attempts to connect directly time out after 20 ms, keeping each failed attempt
                // short.
                SimulatedRadio.DirectConnectTimeout = TimeSpan.FromMilliseconds(20);
                app.Start();
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                app.Resolve<IBleConnectionManager>().RegisterConnectionChanges(null, true);

                // Turning Bluetooth off and on starts the reconnection path that retries on a
                // timer.
                SimulatedRadio.SetBluetooth(false);
                SimulatedRadio.SetBluetooth(true);
                // Three seconds with both instruments away leave the app in acoustic mode.
                await Task.Delay(3000);
                Assert.Equal(EnumAppMode.Acoustic, configuration.AppMode);
                // Once both return, a timer retry reconnects without any further call.
                Array.ForEach(his, hi => hi.InRange = true);

                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: RfModeConnected"));
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
                var paired = app.Resolve<PairedHis>();
                // Both stored instruments end up connected, not only paired.
                Assert.All(new[] { paired.LeftHi, paired.RightHi }, hi => Assert.Equal(Plugin.BLE.Abstractions.DeviceState.Connected, hi.State));
            }
        }

        [Fact]
        public async Task ReconnectHisRetriesOnItsTimerUntilThePairingSucceeds()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                app.Start();
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                configuration.AppMode = EnumAppMode.Acoustic;
                configuration.IsHiInRfState = true;
                // The right is unbonded and away, so the first pairing attempts fail.
                his[1].NativeDevice.SetBondState(Bond.None);
                his[1].InRange = false;

                app.Resolve<IBleConnectionManager>().ReconnectHis();
                // After 300 ms of failed attempts the mode is still acoustic.
                await Task.Delay(300);
                Assert.Equal(EnumAppMode.Acoustic, configuration.AppMode);
                his[1].InRange = true;
                // The right's return and bond let a later timer retry succeed.
                his[1].NativeDevice.SetBondState(Bond.Bonded);

                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: RfModeConnected"));
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
            }
        }

        [Fact]
        public async Task PollingAlarmFiresTheReceiverWhichPollsAgainUntilBothSidesRePair()
        {
            var his = AppHarness.BinauralPair();
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                // Both are away before Start, so the polling pass below cannot reconnect.
                Array.ForEach(his, hi => hi.InRange = false);
                app.Start();
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                configuration.AppMode = EnumAppMode.Acoustic;
                configuration.IsHiInRfState = true;
                SimulatedRadio.DirectConnectTimeout = TimeSpan.FromMilliseconds(20);
                var alarm = app.Resolve<IAlarmService>();

                // Polling sets the ReconnectionPolling alarm; the wait below confirms it is set.
                app.Resolve<IBleConnectionManager>().RunReconnectionPolling();
                await AppHarness.WaitFor(() => alarm.IsAlarmSet(CustomIntentActions.ReconnectionPolling));
                // The short delay lets the polling pass finish before the clock is moved.
                await Task.Delay(100);
                // Traced: after 4 minutes no alarm is due; one more minute, 5 in all, fires
                // exactly one and the receiver takes one wake lock.
                Assert.Equal(0, AndroidHost.AdvanceClock(4 * Minute));
                Assert.Equal(1, AndroidHost.AdvanceClock(Minute));
                Assert.Equal(1, AndroidHost.WakeLocksAcquired);
                // With both still away, the receiver's poll fails and sets the alarm again.
                await AppHarness.WaitFor(() => alarm.IsAlarmSet(CustomIntentActions.ReconnectionPolling));
                await Task.Delay(100);

                Array.ForEach(his, hi => hi.InRange = true);
                // Another 5 minutes fires the new alarm once; this time both are in range.
                Assert.Equal(1, AndroidHost.AdvanceClock(5 * Minute));

                await AppHarness.WaitFor(() => Ui(app, line => line == "connection: RfModeConnected"));
                Assert.Equal(EnumAppMode.Rf, configuration.AppMode);
                Assert.Equal(his[0].Id, app.Resolve<PairedHis>().LeftHi.Id);
                // After both sides re-pair, polling stops and no alarm is left set.
                Assert.False(alarm.IsAlarmSet(CustomIntentActions.ReconnectionPolling));
            }
        }

        /// <summary>
        /// Both SDK levels must behave alike.
        /// </summary>
        [Theory]
        [InlineData(33)]
        [InlineData(22)]
        public async Task PollingAlarmIsSeenWhileSetAndRunsTheReceiverOnlyWhenDue(int sdkInt)
        {
            using (var app = new AppHarness())
            {
                AndroidHost.SetSdkInt(sdkInt);
                var alarm = app.Resolve<IAlarmService>();

                alarm.StartAlarm(TimeSpan.FromSeconds(1), CustomIntentActions.ReconnectionPolling);

                // After the polling alarm is set, IsAlarmSet reports true for
                // UpdateConnectionState too, but not for ActionStartSessionPhase.
                Assert.True(alarm.IsAlarmSet(CustomIntentActions.UpdateConnectionState));
                Assert.False(alarm.IsAlarmSet(CustomIntentActions.ActionStartSessionPhase));
                // FireDueAlarms fires only alarms that are due: none at once, then the 1 s alarm
                // after the 1.1 s delay.
                Assert.Equal(0, AndroidHost.FireDueAlarms());
                await Task.Delay(1100);
                Assert.Equal(1, AndroidHost.FireDueAlarms());
                Assert.Equal(1, AndroidHost.WakeLocksAcquired);
                // The alarm is one-shot: after firing it is no longer set.
                Assert.False(alarm.IsAlarmSet(CustomIntentActions.ReconnectionPolling));
            }
        }

        [Fact]
        public void StopAlarmCancelsThePollingAlarm()
        {
            using (var app = new AppHarness())
            {
                var alarm = app.Resolve<IAlarmService>();
                alarm.StartAlarm(TimeSpan.FromMinutes(5), CustomIntentActions.ReconnectionPolling);

                alarm.StopAlarm();

                Assert.False(alarm.IsAlarmSet(CustomIntentActions.ReconnectionPolling));
                // Ten minutes fire nothing after StopAlarm.
                Assert.Equal(0, AndroidHost.AdvanceClock(10 * Minute));
            }
        }

        [Fact]
        public async Task DetectedActivityReachesAadServiceWhichSendsTheAadFrameUntilStopAad()
        {
            // Program 0 is of kind 1 and the AAD bit is set, so activity changes are allowed to
            // send frames.
            var his = AadInstruments(aadBit: true, programLabel: 1);
            using (var app = new AppHarness(his))
            {
                var aad = await StartAad(app, his);

                // A vehicle report at confidence 90 becomes a Car frame, written once to each
                // side.
                AndroidHost.ReportActivity(DetectedActivity.InVehicle, 90);

                var car = Frame(EnumActivityType.Car);
                await AppHarness.WaitFor(() => his.All(hi => Count(hi, car) == 1));
                Assert.Equal(EnumActivityType.Car, aad.CurrentActivity);

                // After StopAad, a new report changes neither CurrentActivity nor the frames sent.
                aad.StopAad();
                AndroidHost.ReportActivity(DetectedActivity.OnBicycle, 90);

                Assert.Equal(EnumActivityType.Car, aad.CurrentActivity);
                await Task.Delay(200);
                // Only the right side is checked for a Bike frame.
                Assert.Equal(0, Count(his[1], Frame(EnumActivityType.Bike)));
            }
        }

        [Theory]
        [InlineData("nothing")]
        [InlineData("setting")]
        [InlineData("config bit")]
        [InlineData("app mode")]
        [InlineData("sdk")]
        public async Task AadCommandIsAllowedOnlyWithTheSettingTheConfigBitRfModeAndLollipop(string missing)
        {
            // Each case clears exactly one condition; "nothing" clears none, so only that case is
            // allowed.
            var his = AadInstruments(aadBit: missing != "config bit", programLabel: 1);
            using (var app = new AppHarness(his))
            {
                await app.PairAsync(his);
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                configuration.IsAadEnabled = missing != "setting";
                configuration.AppMode = missing == "app mode" ? EnumAppMode.Acoustic : EnumAppMode.Rf;
                // SDK 21 meets the level the test name calls Lollipop; 20 is one below it.
                AndroidHost.SetSdkInt(missing == "sdk" ? 20 : 21);
                var aad = app.Resolve<IAadManager>();
                // CurrentActivity is set directly, so RunAad has an activity to send without any
                // report.
                aad.CurrentActivity = EnumActivityType.Moving;
                bool allowed = missing == "nothing";

                Assert.Equal(allowed, aad.IsAadAllowed());
                aad.RunAad(true);

                var moving = Frame(EnumActivityType.Moving);
                // When not allowed, the wait ends at once; the 200 ms delay then gives any wrong
                // frame time to arrive.
                await AppHarness.WaitFor(() => !allowed || his.All(hi => Count(hi, moving) == 1));
                await Task.Delay(200);
                Assert.All(his, hi => Assert.Equal(allowed ? 1 : 0, Count(hi, moving)));

                if (missing == "setting")
                {
                    // 29 s on, the active-program read after a control write sends AAD only while it is allowed.
                    await Task.Delay(29000);
                    // Program 0 is reported as active on both sides before the control write, so
                    // the following read finds it.
                    Array.ForEach(his, hi => hi.SetCharacteristic(Services.TaltalinHi, ActiveProgramInfoManager.CharacteristicUuid, new byte[] { 0 }));
                    var access = app.Resolve<IBleDeviceAccess>();
                    access.SendVolumeCommand(5);
                    // This wait covers the read that follows the control write; the check after it
                    // shows no AAD frame came with it while the setting is off.
                    await AppHarness.WaitFor(() => app.Resolve<IActiveProgramInfoManager>().GetLatestActiveProgramInfo().Count == 2);
                    await Task.Delay(200);
                    Assert.All(his, hi => Assert.Equal(0, Count(hi, moving)));

                    // Once the setting is on, the same write-then-read path sends the Moving
                    // frame.
                    configuration.IsAadEnabled = true;
                    access.SendVolumeCommand(5);
                    await AppHarness.WaitFor(() => his.All(hi => Count(hi, moving) == 1));
                }
            }
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(3, false)]
        public async Task ActivityUpdatesSendOnlyChangesAndOnlyUnderSimpleOrAdvancedPrograms(byte programLabel, bool sends)
        {
            // Label 2 sends frames and label 3 does not, per the theory data.
            var his = AadInstruments(aadBit: true, programLabel: programLabel);
            using (var app = new AppHarness(his))
            {
                await StartAad(app, his);

                // Three reports give one Moving and one NotMoving frame, so a repeated moving
                // state is not sent a second time.
                AndroidHost.ReportActivity(DetectedActivity.Walking, 80);
                AndroidHost.ReportActivity(DetectedActivity.Running, 80);
                AndroidHost.ReportActivity(DetectedActivity.Still, 80);

                var moving = Frame(EnumActivityType.Moving);
                var notMoving = Frame(EnumActivityType.NotMoving);
                // Only the right side is checked.
                await AppHarness.WaitFor(() => !sends || Count(his[1], moving) + Count(his[1], notMoving) == 2);
                await Task.Delay(200);
                Assert.Equal(sends ? 1 : 0, Count(his[1], moving));
                Assert.Equal(sends ? 1 : 0, Count(his[1], notMoving));
            }
        }

        [Fact]
        public async Task FailedActivityRecognitionCallsSetTheAadSettingToWhatRuns()
        {
            var his = AadInstruments(aadBit: true, programLabel: 1);
            using (var app = new AppHarness(his))
            {
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                // Activity recognition fails, so StartAad turns the AAD setting off, matching the
                // fact that updates are not running.
                AndroidHost.ActivityRecognitionStatusCode = CommonStatusCodes.Error;
                var aad = await StartAad(app, his);
                Assert.False(configuration.IsAadEnabled);

                // Start succeeds and stop fails, so the setting is set back on because updates
                // still run.
                AndroidHost.ActivityRecognitionStatusCode = CommonStatusCodes.Success;
                configuration.IsAadEnabled = true;
                aad.StartAad();
                AndroidHost.ActivityRecognitionStatusCode = CommonStatusCodes.Error;
                configuration.IsAadEnabled = false;
                aad.StopAad();
                Assert.True(configuration.IsAadEnabled);

                // The Car frame proves the updates did keep running after the failed stop.
                AndroidHost.ReportActivity(DetectedActivity.InVehicle, 90);
                await AppHarness.WaitFor(() => Count(his[1], Frame(EnumActivityType.Car)) == 1);
            }
        }

        [Theory]
        [InlineData(true, LocationStatus.On)]
        [InlineData(false, LocationStatus.Off)]
        [InlineData(null, LocationStatus.Unknown)]
        public async Task LocationSettingIsReportedAsOnOffOrUnknown(bool? enabled, LocationStatus expected)
        {
            using (var app = new AppHarness())
            {
                // null means the host gives no on or off answer, which is reported as Unknown.
                AndroidHost.SetLocationEnabled(enabled);
                var results = ListenToLocation(app, out var location);

                location.ConnectToLocationStatusApi();

                await AppHarness.WaitFor(() => Count(results) == 1);
                Assert.Equal(expected, results[0].Status);
                // An answer from the host always comes with a Result object.
                Assert.NotNull(results[0].Result);
            }
        }

        [Fact]
        public async Task LocationIsUnknownAfterTheTimeoutOnlyWhenNoAnswerCame()
        {
            using (var app = new AppHarness())
            {
                // Without Play Services no answer comes, so only the timeout can report.
                AndroidHost.PlayServicesAvailable = false;
                var results = ListenToLocation(app, out var location);

                location.ConnectToLocationStatusApi();
                // Nothing is reported within 4.5 s; the Unknown result comes later and has no
                // Result.
                await Task.Delay(4500);
                Assert.Equal(0, Count(results));
                await AppHarness.WaitFor(() => Count(results) == 1);
                Assert.Equal(LocationStatus.Unknown, results[0].Status);
                Assert.Null(results[0].Result);

                // Two calls that get an Off answer each report once.
                AndroidHost.PlayServicesAvailable = true;
                AndroidHost.SetLocationEnabled(false);
                location.ConnectToLocationStatusApi();
                await AppHarness.WaitFor(() => Count(results) == 2);
                location.ConnectToLocationStatusApi();
                await AppHarness.WaitFor(() => Count(results) == 3);
                // Waiting 5.5 s, past the timeout, adds no Unknown, so the timeout reports only
                // when no answer came.
                await Task.Delay(5500);

                Assert.Equal(new[] { LocationStatus.Unknown, LocationStatus.Off, LocationStatus.Off }, results.Select(r => r.Status));
            }
        }

        /// <summary>Pairs as RF and acoustically paired, and lets the connection manager watch the links.</summary>
        private static async Task<IFoundationConfigurationManager> PairWithUpkeep(AppHarness app, SimulatedHearingInstrument[] his)
        {
            await app.PairAsync(his);
            var configuration = app.Resolve<IFoundationConfigurationManager>();
            // Acoustic pairing is marked done so a lost link can fall back to acoustic mode.
            configuration.IsAcousticPairingDone = true;
            configuration.IsHiInRfState = true;
            // The connection manager starts watching only after pairing and these flags are in
            // place.
            app.Resolve<IBleConnectionManager>().RegisterConnectionChanges(null, true);
            return configuration;
        }

        /// <summary>A binaural pair; config file: AAD bit as given, program 0 of the given kind.</summary>
        private static SimulatedHearingInstrument[] AadInstruments(bool aadBit, byte programLabel)
        {
            var his = AppHarness.BinauralPair();
            foreach (var hi in his)
            {
                // Byte 0 of each config file holds the AAD bit and byte 1 the kind of program 0.
                hi.ConfigFile[0] = (byte)(aadBit ? 1 : 0);
                hi.ConfigFile[1] = programLabel;
            }
            return his;
        }

        /// <summary>Pairs, enables AAD and starts it; activity updates are registered on return.</summary>
        private static async Task<IAadManager> StartAad(AppHarness app, SimulatedHearingInstrument[] his)
        {
            await app.PairAsync(his);
            app.Resolve<IFoundationConfigurationManager>().IsAadEnabled = true;
            var aad = app.Resolve<IAadManager>();
            aad.StartAad();
            // StartAad registers on the main thread; waiting for it is what makes updates
            // registered on return.
            AndroidHost.WaitForMainThread();
            return aad;
        }

        private static List<CustomEventArguments> ListenToLocation(AppHarness app, out IGoogleLocationApiClientManager location)
        {
            // The event may be raised from another thread, so the list is changed and counted only
            // under its own lock, as Count<T> does.
            var results = new List<CustomEventArguments>();
            location = app.Resolve<IGoogleLocationApiClientManager>();
            location.LocationStatusResultEventHandler += (s, e) => { lock (results) results.Add(e); };
            return results;
        }

        /// <summary>
        /// Builds the expected bytes the same way the app builds an AAD frame, so Count can compare
        /// by content.
        /// </summary>
        private static byte[] Frame(EnumActivityType activity) => new AadCommand((byte)activity).GetCommandString();

        /// <summary>
        /// Counts by byte content across all characteristics, since frames are compared as values
        /// and not as references.
        /// </summary>
        private static int Count(SimulatedHearingInstrument hi, byte[] frame) => hi.WrittenFrames.Count(f => f.Data.SequenceEqual(frame));

        private static int Count<T>(List<T> list)
        {
            lock (list)
            {
                return list.Count;
            }
        }

        private static bool Ui(AppHarness app, Func<string, bool> match)
        {
            lock (app.UiEvents)
            {
                // Checks under the lock the UI takes when it adds lines from other threads.
                return app.UiEvents.Any(match);
            }
        }
    }
}
