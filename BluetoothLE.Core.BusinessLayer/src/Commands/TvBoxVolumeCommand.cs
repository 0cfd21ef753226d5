/*
 * Sends a two-byte payload, volume level then mute state, to a characteristic given as a literal
 * UUID on the TaltalinHi service. No CommandId or classifier is set and the base constructor gets
 * no arguments; GetCommandString builds the payload from the two fields alone.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class TvBoxVolumeCommand : BleCommand
    {
        private readonly EnumObleMuteState _muteState;
        private readonly byte _volumeLevel;

        public TvBoxVolumeCommand(byte volumeLevel, EnumObleMuteState muteState)
        {
            _volumeLevel = volumeLevel;
            _muteState = muteState;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = "8B820C6D-0F0C-40BB-B422-3770FA72A864";
            Operation = EnumBleOperation.Write;
        }

        public override byte[] GetCommandString()
        {
            return new[] {_volumeLevel, (byte) _muteState};
        }
    }
}
