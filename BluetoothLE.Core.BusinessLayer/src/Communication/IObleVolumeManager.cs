/*
 * Declares reading, caching and notification registration of the streaming volume as one slider
 * value, sending a new slider value, and the step count of that slider.
 */
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace BluetoothLE.Core.BusinessLayer.Communication
{
    /// <summary>
    /// Streaming (OBLE) volume as one slider value.
    /// </summary>
    public interface IObleVolumeManager
    {
        int ObleStepCount { get; }

        Task<int> ReadObleVolume();

        int GetLatestObleVolume();

        Task<bool> RegisterObleVolume(IDevice hi);

        Task UnRegisterObleVolume(IDevice hi);

        void SendObleVolumeCommand(int obleSliderValue);
    }
}
