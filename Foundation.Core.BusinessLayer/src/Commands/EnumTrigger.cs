namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Who triggered a command; bits 6-7 of the frame's second byte (EnumAck uses bit 5, the
    /// command id bits 0-4).
    /// </summary>
    public enum EnumTrigger
    {
        Control = 0x40,
        Internal = 0x80
    }
}
