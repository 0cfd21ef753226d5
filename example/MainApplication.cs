using Android.App;
using Autofac;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.Fb4H;
using BluetoothLE.Droid.ApplicationLayer.Bootstrapper;
using Foundation.Core.BusinessLayer.CommandProcessor;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Manager;
using Foundation.Droid.ApplicationLayer.Bootstrapper;

namespace HearingRemote.Example
{
    /// <summary>
    /// The app's start class: runs the Foundation and Bluetooth LE bootstrappers when Android creates the application.
    /// </summary>
    public class MainApplication : Application
    {
        /// <summary>
        /// The UI callbacks of this example; they print what reaches them.
        /// </summary>
        public static ConsoleUi Ui { get; } = new ConsoleUi();

        /// <summary>
        /// The task of the server backend check; null when offline.
        /// </summary>
        public System.Threading.Tasks.Task ServerBackendCheck { get; private set; }

        public override void OnCreate()
        {
            base.OnCreate();

            var foundationBootstrapper = new FoundationBootstrapper();
            var bluetoothLeBootstrapper = new BluetoothLeBootstrapper();

            foundationBootstrapper.InitializeFoundationLayer(EnumApplication.RRCall, EnumBrand.Zentario, false, null, this);

            var containerBuilder = new ContainerBuilder();
            foundationBootstrapper.RegisterFoundationClasses(containerBuilder);
            bluetoothLeBootstrapper.RegisterBluetoothLeClasses(containerBuilder);

            // The app's UI answers these callbacks.
            containerBuilder.RegisterInstance(Ui).As<IPromptManager>();
            containerBuilder.RegisterInstance(Ui).As<ICommandProcessorCallback>();
            containerBuilder.RegisterInstance(Ui).As<IBleConnectionCallback>();
            containerBuilder.RegisterInstance(Ui).As<IBleNotificationCallback>();
            containerBuilder.RegisterInstance(Ui).As<IFb4HNewDataCallback>();

            AutofacContainer.IoCContainer = containerBuilder.Build();

            foundationBootstrapper.InitializeFoundationDatabase();
            bluetoothLeBootstrapper.InitializeBluetoothLeDatabase();
            foundationBootstrapper.InitializeFoundationManagers();
            ServerBackendCheck = foundationBootstrapper.StartServerBackendCheck();
        }
    }
}
