/*
 * Builds the SoundList write with CommandId 7 that sets system sound loudness, alongside play (5)
 * and enable (6) under the same classifier. The two constructors set identical fields and differ
 * only in whether the ear side reaches the base; the factory picks the side-less one for
 * Bilateral.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class SystemSoundLoudnessCommand : BleCommand
    {
        public SystemSoundLoudnessCommand(byte value) : base(value)
        {
            CommandId = 7;
            Classifier = EnumCommandClassifier.SoundList;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }

        public SystemSoundLoudnessCommand(byte value, EnumEarSide hiSide) : base(value, hiSide)
        {
            CommandId = 7;
            Classifier = EnumCommandClassifier.SoundList;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
