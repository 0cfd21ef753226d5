namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// GATT operation a BLE command performs.
    /// </summary>
    public enum EnumBleOperation
    {
        Write = 0,
        Read = 1,
        Subscribe = 2
    }
}
