using System.Threading.Tasks;
using Foundation.Core.BusinessLayer.Commands;

namespace Foundation.Core.BusinessLayer.BleSupport
{
    /// <summary>
    /// Runs a generic command over BLE; implemented by the Bluetooth layer.
    /// </summary>
    public interface IBleCommandManager
    {
        Task<bool> ExecuteCommand(ICommand command);
    }
}
