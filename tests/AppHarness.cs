using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Host;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using Foundation.Core.BusinessLayer.Configuration;
using HearingRemote.Example;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Simulation;
using Xunit;

// The app, the stand-in host and the simulated radio are process-wide, as on a phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HearingRemote.Tests
{
    /// <summary>
    /// Starts the app as Android does: a fresh stand-in host and radio with the given instruments,
    /// then <see cref="MainApplication.OnCreate"/>.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public AppHarness(params SimulatedHearingInstrument[] instruments)
        {
            Root = Path.Combine(Path.GetTempPath(), "hearing-remote-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            AndroidHost.Reset(Root);
            SimulatedRadio.Reset();
            foreach (var instrument in instruments)
            {
                SimulatedRadio.AddInstrument(instrument);
            }
            MainApplication.Ui.Print = false;
            Start();
        }

        public string Root { get; }

        public MainApplication Application { get; private set; }

        /// <summary>The lines the app's UI callbacks received.</summary>
        public List<string> UiEvents => MainApplication.Ui.Events;

        /// <summary>A binaural pair of simulated instruments, left first.</summary>
        public static SimulatedHearingInstrument[] BinauralPair(byte leftBattery = 80, byte rightBattery = 65)
        {
            return new[]
            {
                new SimulatedHearingInstrument("HI Left", "00:1A:7D:00:00:01", 0, "HI-1001", "HI-1002", batteryLevel: leftBattery)
                    { ConfigFile = new byte[75] },
                new SimulatedHearingInstrument("HI Right", "00:1A:7D:00:00:02", 1, "HI-1002", "HI-1001", batteryLevel: rightBattery)
                    { ConfigFile = new byte[75] },
            };
        }

        /// <summary>Starts the app again on the same files, as a new process would.</summary>
        public void Start()
        {
            AutofacContainer.IoCContainer?.Dispose();
            AutofacContainer.IoCContainer = null;
            AppData.DbPath = null;
            AppData.LogFilePath = null;
            MainApplication.Ui.Events.Clear();
            Application = new MainApplication();
            Application.OnCreate();
        }

        public T Resolve<T>()
        {
            return AutofacContainer.IoCContainer.Resolve<T>();
        }

        /// <summary>Bonds the instruments in the system and pairs them through the pairing manager.</summary>
        public async Task<EnumBlePairingStatus> PairAsync(params SimulatedHearingInstrument[] instruments)
        {
            foreach (var instrument in instruments)
            {
                instrument.NativeDevice.SetBondState(Bond.Bonded);
            }
            var status = await Resolve<IBlePairingManager>().Pair(Resolve<IBleAdapter>().GetPairedDevicesAndroid());
            await SimulatedRadio.WhenIdle();
            return status;
        }

        /// <summary>Waits until the condition holds, or fails after five seconds.</summary>
        public static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            AutofacContainer.IoCContainer?.Dispose();
            AutofacContainer.IoCContainer = null;
            SimulatedRadio.Reset();
            AndroidHost.WaitForMainThread();
        }
    }
}
