/*
 * Builds the IZoom classifier write with CommandId 5, passing the caller's byte to the base
 * constructor and targeting the TaltalinHi AdvancedControlCommand characteristic.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class IZoomCommand : BleCommand
    {
        public IZoomCommand(byte value) : base(value)
        {
            CommandId = 5;
            Classifier = EnumCommandClassifier.IZoom;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
