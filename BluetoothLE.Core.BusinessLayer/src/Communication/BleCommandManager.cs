/*
 * Turns an application command into a BLE operation and runs it on the paired hearing devices for
 * the command's side. CommandFactory maps the ICommand to a BleCommand carrying a service UUID, a
 * characteristic UUID and an operation. ExecuteCommand then looks these up on each device from
 * PairedHis and either writes or starts notifications. The call succeeds only if every handled
 * device succeeds. Command-processor callbacks are resolved once from the Autofac container and
 * are told only about BluetoothLeException failures.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BluetoothLE.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.BleSupport;
using Autofac;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Foundation.Core.BusinessLayer.CommandProcessor;
using ICommand = Foundation.Core.BusinessLayer.Commands.ICommand;
using EnumBleOperation = Foundation.Core.BusinessLayer.Commands.EnumBleOperation;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    public class BleCommandManager : IBleCommandManager
    {
        private const string LogTag = "BleCommandManager";

        private readonly IActiveProgramInfoManager _activeProgramInfoManager;
        private readonly IBleAdapter _bleAdapter;
        private readonly CommandFactory _commandFactory;
        private readonly ILogger _logger;
        private readonly IAppCenterTracker _appCenterTracker;
        private IEnumerable<ICommandProcessorCallback> _commandProcessorCallbacks = new List<ICommandProcessorCallback>();

        private readonly PairedHis _pairedHis;

        public BleCommandManager(IBleAdapter bleAdapter, CommandFactory commandFactory, PairedHis pairedHis, IActiveProgramInfoManager activeProgramInfoManager,
            ILogger logger, IAppCenterTracker appCenterTracker)
        {
            _bleAdapter = bleAdapter;
            _commandFactory = commandFactory;
            _activeProgramInfoManager = activeProgramInfoManager;
            _pairedHis = pairedHis;
            _logger = logger;
            _appCenterTracker = appCenterTracker;

            // Runs inside the constructor, so callbacks registered in the container after this
            // object is built are never seen.
            ResolveContainerObjects();
        }
        public async Task<bool> ExecuteCommand(ICommand command)
        {
            // Holds the result of the last device handled; isAnyDeviceFailed keeps a failure on
            // any side, so with both sides paired a success on the right does not hide a failure
            // on the left. Returns false when no paired device matches the side.
            var cmdExecutionStatus = false;
            var isAnyDeviceFailed = false;
            BleCommand currentCommand = null;
            // An unmapped command returns false at once, before any logging and without notifying
            // callbacks.
            var bleCommand = _commandFactory.GetCommand(command);
            if (bleCommand == null)
            {
                return false;
            }
            try
            {
                _logger.Log(LogTag, "ExecuteCommand method is called");
                _logger.Log(LogTag, "ExecuteCommand for HI Side " + command.HiSide);
                // Both yields left, then right. Devices are handled one after another, not in
                // parallel.
                var pairedHis = _pairedHis.GetList(command.HiSide);

                foreach (var pairedHi in pairedHis)
                {
                    if (pairedHi != null)
                    {
                        var service = await _bleAdapter.GetService(pairedHi, bleCommand.ServiceUuid);
                        var characteristic = await _bleAdapter.GetCharacteristic(service, bleCommand.CharacteristicUuid);

                        // Set only here, so the check after the loop knows this command reached
                        // a device.
                        currentCommand = bleCommand;

                        // An operation value not listed here leaves cmdExecutionStatus as it was
                        // after the previous device, or false for the first device; that value
                        // then decides the failure flag.
                        switch (bleCommand.Operation)
                        {
                            case EnumBleOperation.Write:
                                cmdExecutionStatus = await _bleAdapter.Write(characteristic, bleCommand.GetCommandString());
                                break;
                            // Read and Subscribe behave the same here: notifications start with a
                            // null handler, so the only result is whether StartNotify succeeded.
                            case EnumBleOperation.Read:
                                cmdExecutionStatus = await _bleAdapter.StartNotify(characteristic, null);
                                break;
                            case EnumBleOperation.Subscribe:
                                cmdExecutionStatus = await _bleAdapter.StartNotify(characteristic, null);
                                break;
                        }
                        isAnyDeviceFailed |= !cmdExecutionStatus;
                        _logger.Log(LogTag, "Executed Command on HI : " + pairedHi.Id);
                        
                    }
                }

                // Checked once after the loop, so the timer starts once per call even when both
                // sides were written. It starts whenever a device was reached, whatever the write
                // returned.
                if (currentCommand != null && TaltalinHiService.AdvancedControlCommand == currentCommand.CharacteristicUuid)
                {
                    _activeProgramInfoManager.StartActiveProgramInfoTimer();
                }
    }
            catch (BluetoothLeException bluetoothLeException)
            {
                _logger.Log(LogTag,"BluetoothLeException occured in ExecuteCommand()\n" + bluetoothLeException.Message + "\n" + bluetoothLeException.StackTrace);
                _logger.File(LogTag,"BluetoothLeException occured in ExecuteCommand()\n" + bluetoothLeException.Message + "\n" + bluetoothLeException.StackTrace);
                _appCenterTracker.TrackEvents(bluetoothLeException);
                isAnyDeviceFailed = true;
                // Stays empty when no callback was registered at construction.
                foreach (var callback in _commandProcessorCallbacks)
                {
                    callback.CommandProcessed(CommandProcessingStatus.BluetoothErrorOccured, command);
                }
            }
            // Example: the left write returns true, then GetService for the right side throws
            // BluetoothLeException. cmdExecutionStatus is still true, but isAnyDeviceFailed is
            // true, so the result is false.
            return cmdExecutionStatus && !isAnyDeviceFailed;
        }

        /// <summary>
        /// A lifetime scope is opened only to check for and resolve the callbacks, and is disposed
        /// straight away; the resolved enumerable is kept in the field.
        /// </summary>
        private void ResolveContainerObjects()
        {
            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                if (scope.IsRegistered<ICommandProcessorCallback>())
                {
                    _commandProcessorCallbacks = scope.Resolve<IEnumerable<ICommandProcessorCallback>>();
                }
            }
        }
    }
}
