namespace BluetoothLE.Core.BusinessLayer.DataFetchingService
{
    /// <summary>
    /// The file a frame request asks for.
    /// </summary>
    public enum EnumFileType
    {
        ConfigFile,
        Fb4H
    }
}
