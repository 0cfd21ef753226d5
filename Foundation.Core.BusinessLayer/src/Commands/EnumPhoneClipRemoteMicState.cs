namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Remote microphone state of the phone clip; sent as a byte.
    /// </summary>
    public enum EnumPhoneClipRemoteMicState
    {
        Off = 0,
        On = 1
    }
}
