using System.Threading.Tasks;

namespace BluetoothLE.Core.BusinessLayer.Fb4H
{
    /// <summary>
    /// Fetches a batch of Fb4H data and updates the day's hearing statistics.
    /// </summary>
    public interface IFb4HManager
    {
        Task StartFb4HOperations();
    }
}
