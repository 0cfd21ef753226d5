using Autofac;
using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// Log goes to IConsoleLog, File to IFileLog. Both are resolved from the container on first use;
    /// lines logged before the container exists, or without a registered log, are dropped.
    /// </summary>
    public class Logger : ILogger
    {
        private IConsoleLog _consoleLog;
        private IFileLog _fileLog;

        public void Log(string tag, string message)
        {
            ResolveContainerObjects();
            _consoleLog?.Log(tag, message);
        }

        public void File(string tag, string message)
        {
            ResolveContainerObjects();
            _fileLog?.Log(tag, message);
        }

        private void ResolveContainerObjects()
        {
            if ((_consoleLog != null && _fileLog != null) || AutofacContainer.IoCContainer == null)
            {
                return;
            }

            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (_consoleLog == null && scope.IsRegistered<IConsoleLog>())
                {
                    _consoleLog = scope.Resolve<IConsoleLog>();
                }

                if (_fileLog == null && scope.IsRegistered<IFileLog>())
                {
                    _fileLog = scope.Resolve<IFileLog>();
                }
            }
        }
    }
}
