namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// Outcome of a processed command.
    /// </summary>
    public enum CommandProcessingStatus
    {
        Success = 0,
        Failure = 1,
        BluetoothErrorOccured = 2
    }
}
