/*
 * Builds the LowBatteryWarning classifier write with CommandId 3, which the factory uses for
 * low-battery interval requests; the interval byte passes straight to the base constructor.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class LowBatteryIntervalCommand : BleCommand
    {
        public LowBatteryIntervalCommand(byte value) : base(value)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.LowBatteryWarning;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
