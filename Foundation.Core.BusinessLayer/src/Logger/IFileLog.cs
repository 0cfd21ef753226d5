/*
 * Platform log-file contract: Logger.File forwards each line to Log, GetFileLogs returns the
 * stored text, and ClearFileLogs reports success.
 */
namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// Platform log file.
    /// </summary>
    public interface IFileLog
    {
        void InitializeFileLogger(bool isAlphaBuild, string logFilePath = null);

        void Log(string logTag, string logMessage);

        string GetFileLogs();

        bool ClearFileLogs();
    }
}
