/*
 * Tests the Android platform services of the Foundation layer: the version check on start, the app
 * and polling log files, shared preferences, localization, the shared pairing-id settings file,
 * rate-the-app, store launch, network fetching, the one-shot timer and version strings. Each test
 * builds its own AppHarness. Calling app.Start() runs startup again, and services resolved
 * afterwards must read back what was stored before. AndroidHost is a static fake device whose
 * network flag, storage root, locale, activity schemes and version fields the tests set directly.
 * Static values such as VersionName and AppData.ApplicationName stay set across tests unless they
 * are restored, as the last test does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Manager;
using Foundation.Core.BusinessLayer.Utilities;
using Foundation.Droid.ApplicationLayer.Manager;
using VersionBackend;
using Xunit;

namespace HearingRemote.Tests
{
    public class FoundationDroidTests
    {
        [Fact]
        public async Task StartFetchesTheVersionStatusOnlineAndSkipsItOffline()
        {
            // VersionServer serves its version string as plain text, as the network-data test
            // confirms with Retrieve.
            using (var server = new VersionServer("9.0.0"))
            using (var app = new AppHarness())
            {
                // Points the version check at the local server before Start so that startup
                // queries it.
                app.Resolve<IFoundationConfigurationManager>().VersionCheckUrl = server.Url.ToString();

                app.Start();
                // ServerBackendCheck holds the started check as a Task<EnumAppVersionStatus>. A
                // served 9.0.0 yields UpdateAvailable.
                Assert.Equal(EnumAppVersionStatus.UpdateAvailable, await (Task<EnumAppVersionStatus>) app.Application.ServerBackendCheck);
                // The result is also stored in the configuration manager's AppVersionStatus.
                Assert.Equal(EnumAppVersionStatus.UpdateAvailable, app.Resolve<IFoundationConfigurationManager>().AppVersionStatus);

                AndroidHost.SetNetworkConnected(false);
                app.Start();
                // With the host offline, Start does not begin a check, and the property is null.
                Assert.Null(app.Application.ServerBackendCheck);
            }
        }

        [Fact]
        public void AlphaBuildsWriteAndReadBackTheirLogAndReleaseStartsDeleteIt()
        {
            using (var app = new AppHarness())
            {
                var fileLog = app.Resolve<IFileLog>();
                // With true, ILogger.File writes are appended to RRCall_LogFile.log in the
                // Documents folder under app.Root.
                fileLog.InitializeFileLogger(true);
                app.Resolve<ILogger>().File("Pairing", "saved");

                var path = Path.Combine(app.Root, "Documents", "RRCall_LogFile.log");
                // Each entry ends with " : RRCall : <tag> : <message>" and a newline, after a
                // prefix this test does not check.
                Assert.EndsWith(" : RRCall : Pairing : saved\n", File.ReadAllText(path));
                Assert.Equal(File.ReadAllText(path), fileLog.GetFileLogs());
                Assert.True(fileLog.ClearFileLogs());
                Assert.Equal("", fileLog.GetFileLogs());

                // Start without initializing the file logger removes the log file.
                app.Start();

                Assert.False(File.Exists(path));
                // Once the file is gone, GetFileLogs returns an error text instead of throwing.
                Assert.StartsWith("Logs could not be retrieved from the File.", app.Resolve<IFileLog>().GetFileLogs());
            }
        }

        [Fact]
        public void PollingLogsAppendTimeStampedLinesToANewNumberedFile()
        {
            using (var app = new AppHarness())
            {
                var logger = app.Resolve<IExternalFileLogger>();
                var folder = Path.Combine(AndroidHost.ExternalStorageRoot, "PollingReconnection");

                // The first CreateExternalStorageDirectory starts PollingLogs1.txt. The second
                // starts PollingLogs2.txt, and later writes go there.
                Assert.True(logger.CreateExternalStorageDirectory());
                logger.WriteToFile("poll 1");
                logger.WriteToFile("poll 2");
                Assert.True(logger.CreateExternalStorageDirectory());
                logger.WriteToFile("poll 3");

                var first = File.ReadAllLines(Path.Combine(folder, "PollingLogs1.txt"));
                Assert.Equal(2, first.Length);
                // Each line is a time stamp of three two-digit groups separated by dots, then " :
                // " and the message.
                Assert.Matches(@"^\d\d\.\d\d\.\d\d : poll 2$", first[1]);
                Assert.EndsWith(" : poll 3", File.ReadAllLines(Path.Combine(folder, "PollingLogs2.txt")).Single());
                // ClearFileContent empties the current file, which is PollingLogs2.txt after the
                // second create.
                Assert.True(logger.ClearFileContent());
                Assert.Equal("", File.ReadAllText(Path.Combine(folder, "PollingLogs2.txt")));
            }
        }

        [Fact]
        public void PreferenceValuesAndOrderedListsRoundTripAndClearedOrEmptyListsReadAsNull()
        {
            using (var app = new AppHarness())
            {
                // Quotes, commas and braces test that list storage survives them. The reversed
                // order (item 12 first) shows that order is kept, not sorted.
                var list = Enumerable.Range(1, 12).Select(i => "item \"" + i + "\", {x}").Reverse().ToList();
                var preferences = app.Resolve<ISharedPreference>();
                preferences.SetValue("name", "Left HI");
                preferences.SetValueAsList("devices", list);
                preferences.SetValueAsList("cleared", list);
                preferences.SetValueAsList("empty", new List<string>());

                // Restarts and resolves again so that values are read back from storage, not from
                // the earlier instance.
                app.Start();
                preferences = app.Resolve<ISharedPreference>();
                preferences.ClearValue("cleared");

                Assert.Equal("Left HI", preferences.GetValue("name"));
                Assert.Equal(list, preferences.GetValueAsList("devices"));
                // After ClearValue, GetValue gives an empty string, while GetValueAsList gives
                // null.
                Assert.Equal("", preferences.GetValue("cleared"));
                Assert.Null(preferences.GetValueAsList("cleared"));
                // An empty list read back is indistinguishable from a missing key: both give null.
                Assert.Null(preferences.GetValueAsList("empty"));
                Assert.Null(preferences.GetValueAsList("missing"));
            }
        }

        private static ILocalizationManager Localization(AppHarness app, EnumApplication application)
        {
            // AppData.ApplicationName is static and selects the language table, so it must be set
            // before the manager is constructed, and it stays set afterwards.
            AppData.ApplicationName = application;
            return new LocalizationManager(app.Resolve<ILogger>(), app.Resolve<IFoundationConfigurationManager>());
        }

        [Theory]
        [InlineData(EnumApplication.SoundWorld, "en")]
        [InlineData(EnumApplication.ResortWireless, "en fr es hi zh zh_TW ja ru")]
        [InlineData(EnumApplication.SpeechDemo, "zh en hi")]
        [InlineData(EnumApplication.Dalratia, "en de zh zh_TW ja nl it es fr nb tr cs pl pt da sv ru ko hu fi th")]
        public void TheLanguageTableFitsTheApplicationAndBrand(EnumApplication application, string codes)
        {
            using (var app = new AppHarness())
            {
                // The key order of SupportedLanguages is compared, not just the set of keys.
                Assert.Equal(codes, string.Join(" ", Localization(app, application).SupportedLanguages.Keys));
            }
        }

        [Fact]
        public void DeviceLocalePicksTheLanguageAndAnUnsupportedLanguageChangesNothing()
        {
            using (var app = new AppHarness())
            {
                var settings = app.Resolve<IFoundationConfigurationManager>();
                var localization = Localization(app, EnumApplication.ResortWireless);
                var configuration = AndroidHost.Resources.Configuration;

                configuration.Locale = new Java.Util.Locale("fr");
                // "fr" is in the ResortWireless table, so the locale selects French and marks the
                // language as initialized.
                localization.InitLanguage();
                Assert.Equal(EnumLanguage.French, settings.Language);
                Assert.True(settings.IsLanguageInitialized);

                configuration.Locale = new Java.Util.Locale("de");
                // "de" is not in the ResortWireless table, so InitLanguage falls back to English
                // and rewrites the device locale to "en".
                localization.InitLanguage();
                Assert.Equal(EnumLanguage.English, settings.Language);
                Assert.Equal("en", configuration.Locale.ToString());
                // An explicit language overrides the device locale.
                localization.InitLanguage(EnumLanguage.Chinese_Traditional);
                Assert.Equal("zh_TW", configuration.Locale.ToString());
                // The locale is reset so that the next zh_TW can only come from UpdateLanguage.
                configuration.Locale = new Java.Util.Locale("en");

                localization.UpdateLanguage(EnumLanguage.Chinese_Traditional);
                Assert.Equal("zh_TW", configuration.Locale.ToString());
                // German is not supported here, so both the locale and the stored language keep
                // their previous values.
                localization.UpdateLanguage(EnumLanguage.German);
                Assert.Equal("zh_TW", configuration.Locale.ToString());
                Assert.Equal(EnumLanguage.Chinese_Traditional, settings.Language);
                Assert.Equal("ja", localization.GetLanguageCode(EnumLanguage.Japanese));
            }
        }

        [Fact]
        public void PairingIdsAreKeptPerBrandAndSideInTheSharedSettingsFile()
        {
            using (var app = new AppHarness())
            {
                // The settings file lives under external storage, shared by brands. Each line is
                // "<brand>_SharedPairingId_<side>=<id>".
                var file = Path.Combine(AndroidHost.ExternalStorageRoot, "Taltalin", "Settings.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Only another brand's left id is present, so this app sees no left id.
                File.WriteAllText(file, "OtherBrand_SharedPairingId_Left=3\n");
                var channel = app.Resolve<ISharedPairingChannel>();
                Assert.False(channel.IsPairingIdExists(EnumEarSide.Left));

                channel.SavePairingId(7, EnumEarSide.Left);
                channel.SavePairingId(9, EnumEarSide.Right);
                // Saving the left side again replaces the value, and the file keeps one line per
                // key, as the three-line check below shows.
                channel.SavePairingId(8, EnumEarSide.Left);

                app.Start();
                channel = app.Resolve<ISharedPairingChannel>();
                Assert.Equal(8, channel.GetPairingId(EnumEarSide.Left));
                Assert.Equal(9, channel.GetPairingId(EnumEarSide.Right));
                Assert.True(channel.IsPairingIdExists(EnumEarSide.Right));
                Assert.False(channel.IsPairingIdChanged(8, EnumEarSide.Left));
                // IsPairingIdChanged is true when the given id differs from the stored one: 7
                // differs from 8.
                Assert.True(channel.IsPairingIdChanged(7, EnumEarSide.Left));
                Assert.Equal(new[] { "OtherBrand_SharedPairingId_Left=3", "Zentario_SharedPairingId_Left=8", "Zentario_SharedPairingId_Right=9" },
                    File.ReadAllLines(file).OrderBy(l => l));

                // A number above a byte, or text, reads as no id.
                channel.SavePairingId(300, EnumEarSide.Both);
                File.AppendAllText(file, "Zentario_SharedPairingId_None=abc\n");
                Assert.Equal(0, channel.GetPairingId(EnumEarSide.Both));
                Assert.Equal(0, channel.GetPairingId(EnumEarSide.None));

                // A shared folder that cannot be made drops the change.
                AndroidHost.ExternalStorageRoot = Path.Combine(file, "unusable");
                channel.SavePairingId(5, EnumEarSide.Left);
                Assert.Contains("Zentario_SharedPairingId_Left=8", File.ReadAllLines(file));
            }
        }

        [Theory]
        [InlineData(19, EnumRateTheAppState.None, true)]
        [InlineData(20, EnumRateTheAppState.None, false)]
        [InlineData(39, EnumRateTheAppState.Declined, false)]
        public void RateTheAppPromptsOnEveryTwentiethLaunchWhileNoChoiceIsStored(int launches, EnumRateTheAppState state, bool prompts)
        {
            using (var app = new AppHarness())
            {
                var settings = app.Resolve<IFoundationConfigurationManager>();
                // Launch count and stored choice are seeded before Start. With 19 a prompt appears
                // and with 20 none does, and a Declined state never prompts.
                settings.AppLaunchCount = launches;
                settings.RateTheAppState = state;

                app.Start();
                var rateTheApp = app.Resolve<IRateTheAppManager>();
                rateTheApp.ShowRateTheAppAlert(app.Application);
                // The second call shows no further prompt, so a prompting launch still gives
                // exactly one.
                rateTheApp.ShowRateTheAppAlert(app.Application);

                Assert.Equal(prompts ? 1 : 0, app.UiEvents.Count(e => e == "rate the app prompt"));
            }
        }

        [Theory]
        [InlineData(true, "market://details?id=com.example.hearingremote")]
        [InlineData(false, "http://play.google.com/store/apps/details?id=com.example.hearingremote")]
        public void LaunchStoreOpensTheMarketUriOrTheWebUriWithoutAMarketApp(bool marketApp, string uri)
        {
            using (var app = new AppHarness())
            {
                if (marketApp)
                {
                    // Registering the market scheme makes a market app appear installed. Without
                    // it, LaunchStore opens the web store address instead.
                    AndroidHost.ActivitySchemes.Add("market");
                }

                app.Resolve<IRateTheAppManager>().LaunchStore(app.Application);

                Assert.Equal(uri, AndroidHost.StartedActivities.Single().Data.ToString());
            }
        }

        [Fact]
        public void NetworkDataIsTheServedTextOrNullAndConnectivityFollowsTheHost()
        {
            using (var app = new AppHarness())
            {
                var fetcher = app.Resolve<INetworkDataFetcher>();
                Uri gone;
                using (var server = new VersionServer("2.1.0"))
                {
                    // Retrieve returns the body the server sends.
                    Assert.Equal("2.1.0", fetcher.Retrieve(server.Url));
                    gone = server.Url;
                }
                // After the server is disposed its address no longer answers, and Retrieve returns
                // null instead of throwing.
                Assert.Null(fetcher.Retrieve(gone));

                var connection = app.Resolve<IInternetConnectionManager>();
                Assert.True(connection.IsInternetConnected());
                // Connectivity is read from the host on each call, not cached.
                AndroidHost.SetNetworkConnected(false);
                Assert.False(connection.IsInternetConnected());
            }
        }

        [Fact]
        public async Task OneShotTimerCallsBackOnceAndCanBeStartedAgainFromItsCallback()
        {
            using (var app = new AppHarness())
            {
                var timer = app.Resolve<Foundation.Core.BusinessLayer.Utilities.ITimer>();
                var calls = 0;
                // The first callback starts the timer again from inside itself. The second run
                // adds one more call, so calls ends at 2.
                timer.StartTimer(30, () =>
                {
                    if (Interlocked.Increment(ref calls) == 1)
                    {
                        timer.StartTimer(30, () => Interlocked.Increment(ref calls));
                    }
                });
                await AppHarness.WaitFor(() => calls == 2);
                // The extra wait shows that the timer does not repeat on its own.
                await Task.Delay(200);
                Assert.Equal(2, calls);
                Assert.False(timer.IsTimerRunning());

                timer.StartTimer(10000, () => Interlocked.Increment(ref calls));
                // RestartTimer replaces the 10-second delay with 30 ms and keeps the callback, so
                // calls reaches 3 quickly.
                timer.RestartTimer(30);
                await AppHarness.WaitFor(() => calls == 3);
                timer.StartTimer(100, () => Interlocked.Increment(ref calls));
                // Stopping before the 100 ms elapse means the callback never runs, and calls stays
                // 3.
                timer.StopTimer();
                await Task.Delay(300);
                Assert.Equal(3, calls);

                // A start while running replaces the callback.
                timer.StartTimer(30, () => Interlocked.Add(ref calls, 10));
                timer.StartTimer(30, () => Interlocked.Increment(ref calls));
                await AppHarness.WaitFor(() => calls >= 4);
                await Task.Delay(200);
                // Only the second callback ran: calls is 4, not 14 or 13.
                Assert.Equal(4, calls);
            }
        }

        [Theory]
        [InlineData("2.5.1.1234", "2.5.1", 23, "6.0")]
        [InlineData("2.5", "2.5", 30, "11")]
        [InlineData("7", "7", 33, "13")]
        [InlineData(null, "", 21, "5.0")]
        public void AppVersionsAreCutToMajorMinorPatchAndTheOsVersionIsTheLevelsRelease(string versionName, string expected, int sdkInt, string osVersion)
        {
            // The try belongs to the using statement. Its finally restores the static VersionName
            // for later tests.
            using (var app = new AppHarness())
            try
            {
                AndroidHost.VersionName = versionName;
                AndroidHost.SetSdkInt(sdkInt);
                // The version is cut to its first three parts: "2.5.1.1234" becomes "2.5.1",
                // shorter versions are kept whole, and null gives an empty string.
                Assert.Equal(expected, app.Resolve<ApplicationUtilsBase>().GetAppMajorMinorPatchVersion());
                // The OS version is the release name of the SDK level set on the host, such as
                // level 23 giving "6.0".
                Assert.Equal(osVersion, app.Resolve<ApplicationUtilsBase>().GetOsVersion());
            }
            finally
            {
                AndroidHost.VersionName = "1.0.0";
            }
        }
    }
}
