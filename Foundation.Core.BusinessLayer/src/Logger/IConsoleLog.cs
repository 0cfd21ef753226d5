namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// Platform console log.
    /// </summary>
    public interface IConsoleLog
    {
        void InitializeLogger(bool isAlphaBuild);

        void Log(string logTag, string logMessage);
    }
}
