using System.Threading.Tasks;
using Autofac;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Manager;

namespace Foundation.Core.BusinessLayer.Bootstrapper
{
    /// <summary>
    /// Base of the platform's Foundation bootstrapper. InitializeFoundationLayer runs before the
    /// container is built, so the loggers are initialised when the container is built (a build
    /// callback), or at once if the container already exists.
    /// </summary>
    public abstract class FoundationBootstraperBase
    {
        /// <summary>
        /// Registers the Foundation core classes (all single instances).
        /// </summary>
        public virtual void RegisterFoundationClasses(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<Logger.Logger>().As<ILogger>().SingleInstance();
            containerBuilder.RegisterType<FoundationConfigurationManager>().As<IFoundationConfigurationManager>().SingleInstance();
            containerBuilder.RegisterType<CommandProcessor.CommandProcessor>().As<CommandProcessor.ICommandProcessor>().SingleInstance();
            containerBuilder.RegisterType<CommandProcessor.CommandPersistence>().As<CommandProcessor.ICommandPersistence>().SingleInstance();
            containerBuilder.RegisterType<AppCenterTracker>().As<IAppCenterTracker>().SingleInstance();
            containerBuilder.RegisterType<VersionCheckManager>().As<IVersionCheckManager>().SingleInstance();
            containerBuilder.RegisterBuildCallback(InitializeLoggers);
        }

        /// <summary>
        /// Stores the app's name, brand, build flag and log path (and the context, if given) in AppData.
        /// </summary>
        public virtual void InitializeFoundationLayer(EnumApplication applicationName, EnumBrand applicationBrand, bool alphaBuild, string logFilePath = null, object context = null)
        {
            AppData.ApplicationName = applicationName;
            AppData.ApplicationBrand = applicationBrand;
            AppData.IsAlphaBuild = alphaBuild;
            AppData.LogFilePath = logFilePath;
            if (context != null)
            {
                AppData.Context = context;
            }

            if (AutofacContainer.IoCContainer != null)
            {
                InitializeLoggers(AutofacContainer.IoCContainer);
            }
        }

        public abstract void InitializeFoundationDatabase();

        public abstract void InitializeFoundationManagers();

        public abstract Task StartServerBackendCheck();

        /// <summary>
        /// Initialises the registered console and file logs from AppData.
        /// </summary>
        private static void InitializeLoggers(ILifetimeScope scope)
        {
            if (scope.IsRegistered<IConsoleLog>())
            {
                scope.Resolve<IConsoleLog>().InitializeLogger(AppData.IsAlphaBuild);
            }

            if (scope.IsRegistered<IFileLog>())
            {
                scope.Resolve<IFileLog>().InitializeFileLogger(AppData.IsAlphaBuild, AppData.LogFilePath);
            }
        }
    }
}
