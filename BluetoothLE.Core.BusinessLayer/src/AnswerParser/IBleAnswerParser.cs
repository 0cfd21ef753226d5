namespace BluetoothLE.Core.BusinessLayer.AnswerParser
{
    /// <summary>
    /// Turns the raw value of a characteristic into the value its callers use.
    /// </summary>
    public interface IBleAnswerParser
    {
        /// <summary>
        /// Returns a boxed int, a string, a ConfigFile, a List of Fb4HPackage or an
        /// ActiveProgramInfo, depending on the characteristic.
        /// </summary>
        dynamic Parse(string characteristicUuid, byte[] data);
    }
}
