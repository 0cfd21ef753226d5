namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Mute state of the streaming (OBLE) volume as the device reports it: 0 muted, 1 unmuted.
    /// </summary>
    public enum EnumObleMuteState
    {
        Muted = 0,
        Unmuted = 1
    }
}
