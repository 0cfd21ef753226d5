// Stand-in for Plugin.BLE's CrossBluetoothLE: the entry point, here over the simulated radio.
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Simulation;

namespace Plugin.BLE
{
    /// <summary>
    /// Gives the single Bluetooth LE instance; it exists before anything else touches it.
    /// </summary>
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => SimulatedRadio.Ble;
    }
}
