namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// Bands of the four-band equalizer.
    /// </summary>
    public enum EnumFourBandEqualizer
    {
        Low = 0,
        MidLow = 1,
        MidHi = 2,
        Hi = 3
    }
}
