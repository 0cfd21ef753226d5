/*
 * Two outcomes of an Fb4H calculation: Success or Failure.
 */
namespace BluetoothLE.Core.BusinessLayer.Fb4H
{
    public enum EnumFb4HCalculationStatus
    {
        Success,
        Failure
    }
}
