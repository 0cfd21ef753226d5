/*
 * Sends each command through the Bluetooth command manager and reports Success or Failure to every
 * registered callback. The manager and the callbacks are looked up in the app container on the
 * first call rather than injected. Once the manager resolves, later calls reuse both without
 * touching the container.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Foundation.Core.BusinessLayer.BleSupport;
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;

namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// Sends every command over Bluetooth (the only channel here) through IBleCommandManager and
    /// reports the outcome to the registered ICommandProcessorCallbacks. Both are resolved from the
    /// container on first use, since the Bluetooth layer registers the command manager.
    /// </summary>
    public class CommandProcessor : ICommandProcessor
    {
        private const string LogTag = "CommandProcessor";

        private readonly ILogger _logger;
        /// <summary>
        /// Null until resolution succeeds; while it is null, each Process call looks both
        /// dependencies up again.
        /// </summary>
        private IBleCommandManager _bleCommandManager;
        private IEnumerable<ICommandProcessorCallback> _commandProcessorCallbacks;

        public CommandProcessor(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Failures from the lookup or from sending are logged to console and file instead of
        /// thrown, so the result stays false.
        /// </summary>
        public async Task<bool> Process(ICommand command)
        {
            var result = false;
            try
            {
                ResolveContainerObjects();
                result = await _bleCommandManager.ExecuteCommand(command);
            }
            catch (Exception exception)
            {
                _logger.Log(LogTag, "Process failed : " + exception.Message);
                _logger.File(LogTag, "Process failed : " + exception.Message + "\n" + exception.StackTrace);
            }

            // When no callback is registered the field is null, so an empty array stands in;
            // BluetoothErrorOccured is never reported here.
            foreach (var callback in _commandProcessorCallbacks ?? new ICommandProcessorCallback[0])
            {
                callback.CommandProcessed(result ? CommandProcessingStatus.Success : CommandProcessingStatus.Failure, command);
            }

            return result;
        }

        private void ResolveContainerObjects()
        {
            if (_bleCommandManager != null)
            {
                return;
            }

            using (var scope = AutofacContainer.IoCContainer.BeginLifetimeScope())
            {
                // Callbacks are optional but the manager is not: its Resolve throws when it is
                // unregistered, and Process catches that.
                if (scope.IsRegistered<ICommandProcessorCallback>())
                {
                    _commandProcessorCallbacks = scope.Resolve<IEnumerable<ICommandProcessorCallback>>();
                }

                _bleCommandManager = scope.Resolve<IBleCommandManager>();
            }
        }
    }
}
