namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Detected user activity; sent to the device as a byte, so the values must stay fixed.
    /// </summary>
    public enum EnumActivityType
    {
        NotMoving = 0,
        Moving = 1,
        Bike = 2,
        Car = 3,
        Invalid = 4
    }
}
