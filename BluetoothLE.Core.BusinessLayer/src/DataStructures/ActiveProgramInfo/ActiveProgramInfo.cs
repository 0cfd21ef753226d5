namespace BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo
{
    /// <summary>
    /// The active program info of one hearing instrument (byte layout in BleAnswerParser).
    /// </summary>
    public class ActiveProgramInfo
    {
        public UserControl UserControl { get; set; }
    }
}
