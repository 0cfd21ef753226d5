namespace BluetoothLE.Core.BusinessLayer.Fb4H
{
    /// <summary>
    /// The classifier's listening situations, in the order of Fb4HPackage.Class1Raw to Class6Raw.
    /// </summary>
    public enum EnumListeningSituation
    {
        SpeechInQuiet,
        SpeechInNoise,
        Noise,
        Music,
        Car,
        Quiet
    }
}
