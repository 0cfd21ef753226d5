using System.Threading.Tasks;
using Foundation.Core.BusinessLayer.Commands;

namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// Sends generic commands to the devices.
    /// </summary>
    public interface ICommandProcessor
    {
        /// <summary>
        /// Sends the command; the task gives true when it reached a device.
        /// </summary>
        Task<bool> Process(ICommand command);
    }
}
