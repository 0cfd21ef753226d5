using System.IO;
using System.Threading.Tasks;
using Autofac;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.Bootstrapper;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Utilities;
using Foundation.Core.BusinessLayer.Manager;
using Foundation.Droid.ApplicationLayer.Logger;
using Foundation.Droid.ApplicationLayer.Utilities;
using Foundation.Droid.ApplicationLayer.Manager;

namespace Foundation.Droid.ApplicationLayer.Bootstrapper
{
    public class FoundationBootstrapper : FoundationBootstraperBase
    {
        /// <summary>
        /// Register foundation classes with autofac container builder
        /// </summary>
        /// <param name="containerBuilder">autofac automatic builder</param>
        public override void RegisterFoundationClasses(ContainerBuilder containerBuilder)
        {
            //call the base method
            base.RegisterFoundationClasses(containerBuilder);

            //register the android services
            containerBuilder.RegisterType<ConsoleLog>().As<IConsoleLog>().SingleInstance();
            // The logger is a single instance, but its state is held in AppData, so every instance
            // would share the same path and build flag.
            containerBuilder.RegisterType<FileLog>().As<IFileLog>().SingleInstance();
            // Timer and the connection manager get a fresh instance per lifetime scope, unlike the
            // singletons here.
            containerBuilder.RegisterType<Timer>().As<ITimer>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<SharedPreference>().As<ISharedPreference>().SingleInstance();
            containerBuilder.RegisterType<ExternalFileLogger>().As<IExternalFileLogger>().SingleInstance();
            containerBuilder.RegisterType<InternetConnectionManager>().As<IInternetConnectionManager>().InstancePerLifetimeScope();

            //register the application utils
            containerBuilder.RegisterType<ApplicationUtils>().As<ApplicationUtilsBase>().SingleInstance();
            containerBuilder.RegisterType<LocalizationManager>().As<ILocalizationManager>().SingleInstance();
            containerBuilder.RegisterType<SharedPairingChannel>().As<ISharedPairingChannel>().SingleInstance();
            containerBuilder.RegisterType<NetworkDataFetcher>().As<INetworkDataFetcher>().SingleInstance();
            containerBuilder.RegisterType<RateTheAppManager>().As<IRateTheAppManager>().SingleInstance();
        }

        /// <summary>
        /// Initialize foundation database
        /// </summary>
        public override void InitializeFoundationDatabase()
        {
            // A path already set in AppData is kept, so it can be chosen before this method runs.
            if (AppData.DbPath == null)
            {
                AppData.DbPath = GetDbPath();
            }

            IFoundationConfigurationManager foundationConfigurationManager;
            ApplicationUtilsBase applicationUtilsBase;

            // Services are resolved inside a short scope and used after it is disposed; this holds
            // for singletons, which outlive the scope, but a per-scope registration would be used
            // after disposal.
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                //get the foundation configuration manager
                foundationConfigurationManager = scope.Resolve<IFoundationConfigurationManager>();

                //get the application utils base
                applicationUtilsBase = scope.Resolve<ApplicationUtilsBase>();
            }

            //now check the version to know wether this is an update or a fresh install
            if (string.IsNullOrEmpty(foundationConfigurationManager.AppVersion) == false)
            {
                //now check the versions
                if (foundationConfigurationManager.AppVersion.Equals(applicationUtilsBase.GetAppMajorMinorPatchVersion()) == true)
                {
                    //the app has not been updated
                    AppData.IsAppUpdated = false;
                }
                else
                {
                    //this is an app update
                    AppData.IsAppUpdated = true;
                }
            }
            else
            {
                //this is a fresh install
                AppData.IsAppUpdated = true;
            }

            //update the app name in configuration manager
            foundationConfigurationManager.AppName = AppData.ApplicationName;

            //update the platform name in the configuration ,manager
            foundationConfigurationManager.AppPlatform = AppData.ApplicationPlatform;

            //update the brand name in the configuration manager
            foundationConfigurationManager.AppBrand = AppData.ApplicationBrand;

            //update the app build configuration
            foundationConfigurationManager.IsAlphaBuild = AppData.IsAlphaBuild;

            //store the installed version, so the next start can tell an update from a plain start
            foundationConfigurationManager.AppVersion = applicationUtilsBase.GetAppMajorMinorPatchVersion();
        }

        /// <summary>
        /// Initialize Foundation Layer
        /// </summary>
        /// <param name="applicationName">name of application that is being initialized</param>
        /// <param name="applicationBrand">brand of the application that is being initialized</param>
        /// <param name="logFilePath">path of log file</param>
        /// <param name="alphaBuild">build type, alpha or not</param>
        /// <param name="context">application context of the current running application</param>
        public override void InitializeFoundationLayer(EnumApplication applicationName, EnumBrand applicationBrand, bool alphaBuild, string logFilePath = null, object context = null)
        {
            // The platform is set before calling the base method so the base initialization sees
            // Android.
            AppData.ApplicationPlatform = EnumPlatform.Android;

            //set the context
            AppData.Context = context;

            //call the base method
            base.InitializeFoundationLayer(applicationName, applicationBrand, alphaBuild, logFilePath);
        }

        /// <summary>
        /// Initialize foundation manager
        /// </summary>
        public override void InitializeFoundationManagers()
        {
            IRateTheAppManager rateTheAppManager;

            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                rateTheAppManager = scope.Resolve<IRateTheAppManager>();
            }

            //initialize rate the app manager
            rateTheAppManager.Initialize();
        }

        /// <summary>
        /// Get the database path
        /// </summary>
        /// <returns>the database path</returns>
        private string GetDbPath()
        {
            string dbPath = null;

            // Each known app gets its own database file in the personal folder; any other
            // application value leaves the path null.
            switch (AppData.ApplicationName)
            {
                case EnumApplication.RRCall:
                    dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "RRC_DB.db");
                    break;

                case EnumApplication.LightSave:
                    dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "BASIC_DB.db");
                    break;

                case EnumApplication.LightCloud:
                    dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "lightcloud.db");
                    break;

                case EnumApplication.Kiosk:
                    dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "KIOSK_DB.db");
                    break;
            }

            return dbPath;
        }

        /// <summary>
        /// Start Server Backend Check
        /// </summary>
        /// <returns>a task</returns>
        public override Task StartServerBackendCheck()
        {
            // Stays null when offline, so callers must check for null before awaiting the returned
            // task.
            Task appVersionStatus = null;

            IVersionCheckManager versionCheckManager;
            IInternetConnectionManager internetConnectionManager;
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                versionCheckManager = scope.Resolve<IVersionCheckManager>();
                internetConnectionManager = scope.Resolve<IInternetConnectionManager>();
            }

            if (internetConnectionManager.IsInternetConnected())
            {
                //start the server check here
                appVersionStatus = versionCheckManager.GetAppVersionStatus(false);
            }

            return appVersionStatus;
        }
    }
}
