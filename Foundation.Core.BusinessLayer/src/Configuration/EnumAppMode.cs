namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Transport mode of the app; BinaryUser is the RF mode.
    /// </summary>
    public enum EnumAppMode
    {
        Uninitialized = 0,
        Acoustic = 1,
        Rf = 2,
        BinauralInteraction = 3,
        DataCollection = 4,
        BinaryUser = Rf
    }
}
