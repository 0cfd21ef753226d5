/*
 * Builds the write command for the Aad classifier with CommandId 1, aimed at the TaltalinHi
 * AdvancedControlCommand characteristic; the byte value passes to the base constructor unchanged.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class AadCommand : BleCommand
    {
        public AadCommand(byte value) : base(value)
        {
            CommandId = 1;
            Classifier = EnumCommandClassifier.Aad;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
