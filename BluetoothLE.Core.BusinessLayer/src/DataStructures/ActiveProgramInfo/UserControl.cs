namespace BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo
{
    /// <summary>
    /// The user-controlled state of an instrument.
    /// </summary>
    public class UserControl
    {
        /// <summary>
        /// Number of the running program, as in the config file's program list.
        /// </summary>
        public int CurrentProgram { get; set; }
    }
}
