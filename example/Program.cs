using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DeviceAccess;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Manager;
using Plugin.BLE.Simulation;
using VersionBackend;

namespace HearingRemote.Example
{
    /// <summary>
    /// The host's part: a stand-in Android system with two simulated hearing instruments, then the app
    /// as its UI would drive it.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            AndroidHost.Reset(Path.Combine(Path.GetTempPath(), "hearing-remote-example"));
            SimulatedRadio.Reset();
            var left = new SimulatedHearingInstrument("HI Left", "00:1A:7D:00:00:01", 0, "HI-1001", "HI-1002", batteryLevel: 80);
            var right = new SimulatedHearingInstrument("HI Right", "00:1A:7D:00:00:02", 1, "HI-1002", "HI-1001", batteryLevel: 65);
            // 75 bytes is the config-file length documented on ConfigFile.
            left.ConfigFile = new byte[75];
            right.ConfigFile = new byte[75];
            SimulatedRadio.AddInstrument(left);
            SimulatedRadio.AddInstrument(right);

            // OnCreate must run before the scope below is opened, because OnCreate is what assigns
            // AutofacContainer.IoCContainer.
            var application = new MainApplication();
            application.OnCreate();

            // Both the server and the scope are disposed when Main leaves this block, including on
            // the early return of 1.
            using (var versionServer = new VersionServer("2.0.0"))
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                var configuration = scope.Resolve<IFoundationConfigurationManager>();
                Console.WriteLine($"Started {AppData.ApplicationName}: launch {configuration.AppLaunchCount}, app updated: {AppData.IsAppUpdated}");

                // Points the check at the local server, which publishes 2.0.0; the result is
                // UpdateAvailable only when the installed major.minor.patch version is lower than
                // that.
                configuration.VersionCheckUrl = versionServer.Url.ToString();
                var versionStatus = await scope.Resolve<IVersionCheckManager>().GetAppVersionStatus(true);
                Console.WriteLine($"Version check against published 2.0.0: {versionStatus}");

                var pairingManager = scope.Resolve<IAndroidPairingManager>();
                var discovered = await pairingManager.GetDiscoveredDevices();
                // The printed position is the index that Pair takes.
                for (var position = 0; position < discovered.Count; position++)
                {
                    var hi = discovered[position];
                    Console.WriteLine($"Discovered {position}: {hi.HiName} ({hi.EarSide}, {hi.Guids.Count} instrument(s))");
                }
                if (discovered.Count == 0)
                {
                    Console.WriteLine("No hearing instruments found");
                    return 1;
                }

                // Pairs the first discovered entry, the one printed as position 0.
                var status = await pairingManager.Pair(0);
                Console.WriteLine($"Pairing: {status}, paired side {configuration.PairedHiSide}");

                // Records the combined frame count first; the loop after the command then polls
                // every 100 ms, at most 50 times (about 5 seconds), until the two instruments
                // together hold at least two more written frames.
                var framesBefore = left.WrittenFrames.Count + right.WrittenFrames.Count;
                scope.Resolve<IBleDeviceAccess>().SendVolumeCommand(5);
                for (var i = 0; i < 50 && left.WrittenFrames.Count + right.WrittenFrames.Count < framesBefore + 2; i++)
                {
                    await Task.Delay(100);
                }
                foreach (var instrument in new[] { left, right })
                {
                    var frame = instrument.WrittenFrames.LastOrDefault();
                    // The ?? passes an empty array to BitConverter instead of null, which prints
                    // an empty byte string.
                    Console.WriteLine($"{instrument.Name} received {BitConverter.ToString(frame.Data ?? new byte[0])}");
                }

                var battery = await scope.Resolve<IBatteryStatusManager>().ReadBatteryStatus();
                // Each entry prints as its key, its value and a percent sign, and the entries are
                // joined with a comma.
                Console.WriteLine("Battery: " + string.Join(", ", battery.Select(pair => $"{pair.Key} {pair.Value} %")));
            }
            return 0;
        }
    }
}
