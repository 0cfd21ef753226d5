using Foundation.Core.BusinessLayer.Commands;

namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// Implemented by the UI to hear the outcome of commands.
    /// </summary>
    public interface ICommandProcessorCallback
    {
        void CommandProcessed(CommandProcessingStatus status, ICommand command);
    }
}
