/*
 * Builds the power-on delay write, which uses the SetIsolationPeakOutput classifier with CommandId
 * 1; the delay byte passes to the base constructor and is written to AdvancedControlCommand.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class PowerOnDelayCommand : BleCommand
    {
        public PowerOnDelayCommand(byte value) : base(value)
        {
            CommandId = 1;
            Classifier = EnumCommandClassifier.SetIsolationPeakOutput;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
