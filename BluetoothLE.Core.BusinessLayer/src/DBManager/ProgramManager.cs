using Foundation.Core.BusinessLayer.DataStructures;
using Foundation.Core.BusinessLayer.DBManager;

namespace BluetoothLE.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Describes program numbers from the stored config file's program list.
    /// </summary>
    public class ProgramManager : IProgramManager
    {
        private readonly IConfigFileManager _configFileManager;

        public ProgramManager(IConfigFileManager configFileManager)
        {
            _configFileManager = configFileManager;
        }

        /// <summary>
        /// Never null: without a config file, or for a number outside its list, the label is
        /// EnumProgramMode.None.
        /// </summary>
        public Program GetProgram(int programNumber)
        {
            var labels = _configFileManager.GetConfigFile()?.ProgramNameLabels;
            var label = labels != null && programNumber >= 0 && programNumber < labels.Length
                ? labels[programNumber]
                : (int)EnumProgramMode.None;
            return new Program { ProgramNameLabel = label };
        }
    }
}
