namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Whether the device plays its indicator sound; bit 7 of the frame's third byte.
    /// </summary>
    public enum SoundIndicator
    {
        Off = 0,
        VolumeChange = 1
    }
}
