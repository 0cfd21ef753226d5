namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Whether the device acknowledges the command; bit 5 of the frame's second byte.
    /// </summary>
    public enum EnumAck
    {
        None = 0x00,
        Ack = 0x20
    }
}
