/*
 * Fills an Autofac ContainerBuilder with the core managers, parsers and utilities, mapping most of
 * them to their interfaces. Types marked SingleInstance are shared by every resolver for the life
 * of the container. The rest use Autofac's default and get a new instance per dependency, which
 * suits classes whose calls keep nothing between them.
 */
using Autofac;
using BluetoothLE.Core.BusinessLayer.AnswerParser;
using BluetoothLE.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DataFetchingService;
using BluetoothLE.Core.BusinessLayer.DBManager;
using BluetoothLE.Core.BusinessLayer.DeviceAccess;
using BluetoothLE.Core.BusinessLayer.Fb4H;
using BluetoothLE.Core.BusinessLayer.Manager;
using BluetoothLE.Core.BusinessLayer.PairingManager;
using BluetoothLE.Core.BusinessLayer.Utilities;
using Foundation.Core.BusinessLayer.AnswerParser;
using Foundation.Core.BusinessLayer.BleSupport;
using Foundation.Core.BusinessLayer.DBManager;

namespace BluetoothLE.Core.BusinessLayer.Bootstrapper
{
    /// <summary>
    /// Registers the Bluetooth LE core classes; the platform adds its own and chooses the database.
    /// </summary>
    public abstract class BluetoothLeBootstrapperBase
    {
        /// <summary>
        /// Classes that keep state (devices, latest values, pending reads) are single instances.
        /// </summary>
        public virtual void RegisterBluetoothLeClasses(ContainerBuilder containerBuilder)
        {
            // There is one shared adapter, so every manager works through the same adapter
            // instance.
            containerBuilder.RegisterType<BleAdapter>().As<IBleAdapter>().SingleInstance();
            // PairedHis is registered as its concrete type. ActiveProgramInfoManager and
            // BleNotificationManager take PairedHis directly and must see the same paired list.
            containerBuilder.RegisterType<PairedHis>().SingleInstance();
            containerBuilder.RegisterType<CommandFactory>();
            containerBuilder.RegisterType<FirmwareVolumeTuning>();
            containerBuilder.RegisterType<BleCommandManager>().As<IBleCommandManager>();
            containerBuilder.RegisterType<BleConnectionManager>().As<IBleConnectionManager>().SingleInstance();
            containerBuilder.RegisterType<BatteryStatusManager>().As<IBatteryStatusManager>().SingleInstance();
            containerBuilder.RegisterType<ObleVolumeManager>().As<IObleVolumeManager>().SingleInstance();
            // BleNotificationManager resolves its IBleNotificationCallback set once, in its
            // constructor. As a single instance it keeps that set from its first resolve onward.
            containerBuilder.RegisterType<BleNotificationManager>().As<IBleNotificationManager>().SingleInstance();
            containerBuilder.RegisterType<BlePairingManager>().As<IBlePairingManager>().SingleInstance();
            // This must be shared: the read timer, the latest info per side and the overlap flag
            // live in the instance, and a second instance would run a second timer.
            containerBuilder.RegisterType<ActiveProgramInfoManager>().As<IActiveProgramInfoManager>().SingleInstance();
            containerBuilder.RegisterType<BleDeviceAccess>().As<IBleDeviceAccess>();
            // The parser keeps no state between calls, so a new one per dependency changes nothing
            // in behaviour.
            containerBuilder.RegisterType<BleAnswerParser>().As<IBleAnswerParser>();
            containerBuilder.RegisterType<AnswerParserUtils>();
            // Qualified because the namespace and the class share the name DataFetchingService.
            containerBuilder.RegisterType<DataFetchingService.DataFetchingService>().As<IDataFetchingService>().SingleInstance();
            containerBuilder.RegisterType<Fb4HManager>().As<IFb4HManager>().SingleInstance();
            containerBuilder.RegisterType<Fb4HCalculator>();
            containerBuilder.RegisterType<Fb4HDataManager>().As<IFb4HDataManager>();
            containerBuilder.RegisterType<ConfigFileManager>().As<IConfigFileManager>().SingleInstance();
            containerBuilder.RegisterType<ProgramManager>().As<IProgramManager>();
            containerBuilder.RegisterType<BleUtilities>();
        }

        /// <summary>
        /// Sets AppData.DbPath for the Bluetooth LE data.
        /// </summary>
        public abstract void InitializeBluetoothLeDatabase();
    }
}
