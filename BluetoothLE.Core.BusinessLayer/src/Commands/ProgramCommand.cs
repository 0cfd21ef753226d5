/*
 * Builds the SoundProgram write with CommandId 3, handing both the program byte and the sound
 * indicator to the base constructor, so the caller's indicator choice travels with the command.
 */
using Foundation.Core.BusinessLayer.Commands;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class ProgramCommand : BleCommand
    {
        public ProgramCommand(byte value, SoundIndicator soundIndicator) : base(value, soundIndicator)
        {
            CommandId = 3;
            Classifier = EnumCommandClassifier.SoundProgram;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
