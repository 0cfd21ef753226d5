/*
 * Adds Android types to an Autofac container after the shared base registrations and chooses the
 * SQLite database path for the running application. Each type added here is registered as a single
 * instance. InitializeBluetoothLeDatabase sets AppData.DbPath only while it is null, with a file
 * name in the personal folder chosen by AppData.ApplicationName.
 */
using System;
using System.IO;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Bootstrapper;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Manager;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using BluetoothLE.Core.BusinessLayer.Utilities;
using BluetoothLE.Droid.ApplicationLayer.Communication;
using BluetoothLE.Droid.ApplicationLayer.Manager;
using BluetoothLE.Droid.ApplicationLayer.PairingManager;
using Foundation.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Droid.ApplicationLayer.Bootstrapper
{
    /// <summary>
    ///     Resolves all Android dependencies
    /// </summary>
    public class BluetoothLeBootstrapper : BluetoothLeBootstrapperBase
    {
        /// <summary>
        ///     Registers the android bluetooth le classes.
        /// </summary>
        /// <param name="containerBuilder">The container builder.</param>
        public override void RegisterBluetoothLeClasses(ContainerBuilder containerBuilder)
        {
            // Base registrations run first; by Autofac's default, a later registration of the same
            // service wins, so these Android types take precedence for any interface the base also
            // registers.
            base.RegisterBluetoothLeClasses(containerBuilder);
            containerBuilder.RegisterType<AndroidBleAdapter>().As<IAndroidBleAdapter>().SingleInstance();
            containerBuilder.RegisterType<AndroidPairingManager>().As<IAndroidPairingManager>().SingleInstance();
            // These two are registered without As, so they resolve only by their concrete type.
            containerBuilder.RegisterType<AadService>().SingleInstance();
            containerBuilder.RegisterType<GoogleApiClientManager>().SingleInstance();
            containerBuilder.RegisterType<GoogleLocationApiClientManager>().As<IGoogleLocationApiClientManager>()
                .SingleInstance();
            containerBuilder.RegisterType<AadManager>().As<IAadManager>().SingleInstance();
            containerBuilder.RegisterType<AlarmService>().As<IAlarmService>().SingleInstance();
        }

        public override void InitializeBluetoothLeDatabase()
        {
            // A path that is already set is kept, so repeat calls do not overwrite it.
            if (AppData.DbPath == null)
            {
                AppData.DbPath = GetDbPath();
            }
        }

        private string GetDbPath()
        {
            string sqliteFilename = null;
            // An application not listed leaves the name null, so DbPath stays null and the next
            // call tries again.
            switch (AppData.ApplicationName)
            {
                case EnumApplication.Landazo:
                    // For example, Landazo gets the personal folder joined with RRC_DB.db.
                    sqliteFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        "RRC_DB.db");
                    break;
                case EnumApplication.Prinefen:
                    sqliteFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        "BASIC_DB.db");
                    break;
                case EnumApplication.GalneNix:
                    sqliteFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        "galnenix.db");
                    break;
            }
            return sqliteFilename;
        }
    }
}
