/*
 * Status values for device connections and location results; LocationStatus defaults to Unknown,
 * which is zero.
 */
namespace BluetoothLE.Droid.ApplicationLayer.Uitilities
{
    public enum EnumConnectionStatus
    {
        DiscoveryFailed = 0,
        Bonded = 1,
        UnBonded = 2,
        Connected = 3
    }

    public enum LocationStatus
    {
        Unknown = 0,
        On = 1,
        Off = 2
    }
}
