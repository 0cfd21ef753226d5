namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Ear side of a hearing instrument. The aliases join names used in different parts of the code.
    /// </summary>
    public enum EnumEarSide
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3,
        UnsupportedBimodal = 4,
        LeftEar = Left,
        RightEar = Right,
        Bilateral = Both,
        Binaural = Both,
        BothEars = Both,
        Undefined = Both
    }
}
