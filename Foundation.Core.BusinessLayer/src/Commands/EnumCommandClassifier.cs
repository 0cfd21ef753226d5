namespace Foundation.Core.BusinessLayer.Commands
{
    /// <summary>
    /// First byte of a BLE control frame: the feature group the command belongs to.
    /// </summary>
    public enum EnumCommandClassifier : byte
    {
        Aad = 0x01,
        AcousticPairing = 0x02,
        CrossVolume = 0x03,
        DeviceState = 0x04,
        FourBandEqualizer = 0x05,
        IZoom = 0x06,
        LowBatteryWarning = 0x07,
        PhoneClipRemoteMic = 0x08,
        PresetMute = 0x09,
        RfOperationMode = 0x0A,
        SetIsolationPeakOutput = 0x0B,
        Slnf = 0x0C,
        SoundControl = 0x0D,
        SoundList = 0x0E,
        SoundProgram = 0x0F,
        Volume = 0x10,
        WhiteSignalControl = 0x11
    }
}
