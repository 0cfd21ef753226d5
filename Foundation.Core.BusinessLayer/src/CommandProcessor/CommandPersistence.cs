using Foundation.Core.BusinessLayer.Configuration;
using SQLite;

namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// Keeps the last value sent per setting kind in the CommandValue table of the SQLite database at
    /// AppData.DbPath. Keys: Program, ReceiverMute, Volume, TinnitusVolume, SoundControl,
    /// CrossControl, LowBatteryInterval; the per-ear overloads append "_Left", "_Right" or "_Both".
    /// </summary>
    public class CommandPersistence : ICommandPersistence
    {
        private string _tableCreatedFor;

        public void SaveProgramValue(byte value) => Save("Program", value);

        public void SaveReceiverMuteValue(byte value) => Save("ReceiverMute", value);

        public void SaveReceiverMuteValue(byte value, EnumEarSide hiSide) => Save("ReceiverMute" + SideSuffix(hiSide), value);

        public void SaveVolumeValue(byte value) => Save("Volume", value);

        public void SaveVolumeValue(byte value, EnumEarSide hiSide) => Save("Volume" + SideSuffix(hiSide), value);

        public void SaveTinnitusVolumeValue(byte value) => Save("TinnitusVolume", value);

        public void SaveTinnitusVolumeValue(byte value, EnumEarSide hiSide) => Save("TinnitusVolume" + SideSuffix(hiSide), value);

        public void SaveSoundControlValue(byte value) => Save("SoundControl", value);

        public void SaveCrossControlValue(byte value) => Save("CrossControl", value);

        public void SaveLowBatteryIntervalValue(byte value) => Save("LowBatteryInterval", value);

        /// <summary>
        /// The last value saved under the key (see the class comment), or null if none was saved.
        /// </summary>
        public byte? GetValue(string key)
        {
            using (var connection = Open())
            {
                var row = connection.Find<CommandValue>(key);
                return row == null ? (byte?) null : (byte) row.Value;
            }
        }

        private void Save(string key, byte value)
        {
            using (var connection = Open())
            {
                connection.InsertOrReplace(new CommandValue { Key = key, Value = value });
            }
        }

        private static string SideSuffix(EnumEarSide hiSide)
        {
            switch (hiSide)
            {
                case EnumEarSide.Left:
                    return "_Left";
                case EnumEarSide.Right:
                    return "_Right";
                case EnumEarSide.Both:
                    return "_Both";
                default:
                    return "_" + (int) hiSide;
            }
        }

        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(AppData.DbPath);
            if (_tableCreatedFor != AppData.DbPath)
            {
                connection.CreateTable<CommandValue>();
                _tableCreatedFor = AppData.DbPath;
            }

            return connection;
        }
    }
}
