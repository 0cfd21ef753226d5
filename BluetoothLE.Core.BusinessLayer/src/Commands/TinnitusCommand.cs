/*
 * Builds the WhiteSignalControl write with CommandId 5; the factory has already inverted the level
 * by passing 0x0F minus it, so a level of 3 arrives here as 12.
 */
using Foundation.Core.BusinessLayer.Commands;
using Foundation.Core.BusinessLayer.Configuration;
using BluetoothLE.Core.BusinessLayer.Configuration;

namespace BluetoothLE.Core.BusinessLayer.Commands
{
    public class TinnitusCommand : BleCommand
    {
        public TinnitusCommand(byte value) : base(value)
        {
            CommandId = 5;
            Classifier = EnumCommandClassifier.WhiteSignalControl;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }


        /// <summary>
        /// The factory chooses this overload for any ear side other than Bilateral; its fields
        /// match those of the side-less constructor.
        /// </summary>
        public TinnitusCommand(byte value, EnumEarSide hiSide) : base(value, hiSide)
        {
            CommandId = 5;
            Classifier = EnumCommandClassifier.WhiteSignalControl;
            ServiceUuid = Services.TaltalinHi;
            CharacteristicUuid = TaltalinHiService.AdvancedControlCommand;
            Operation = EnumBleOperation.Write;
        }
    }
}
