namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// App logger: Log writes a console line, File a log-file line.
    /// </summary>
    public interface ILogger
    {
        void Log(string tag, string message);

        void File(string tag, string message);
    }
}
