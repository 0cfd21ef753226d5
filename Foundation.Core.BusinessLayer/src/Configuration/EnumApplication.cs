namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// The applications built on these layers; aliases name the same app (same database file).
    /// </summary>
    public enum EnumApplication
    {
        RRCall = 0,
        LightSave = 1,
        LightCloud = 2,
        Kiosk = 3,
        SpeechDemo = 4,
        SoundWorld = 5,
        ResortWireless = 6,
        Dalratia = 7,
        UserSupport = 8,
        Quickfix = 9,
        Landazo = RRCall,
        Prinefen = LightSave,
        GalneNix = LightCloud
    }
}
