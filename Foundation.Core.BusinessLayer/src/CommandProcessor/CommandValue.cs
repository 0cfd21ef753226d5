using SQLite;

namespace Foundation.Core.BusinessLayer.CommandProcessor
{
    /// <summary>
    /// One row of the command value table: setting kind (with "_Left"/"_Right" for one ear) and
    /// the last value sent.
    /// </summary>
    public class CommandValue
    {
        [PrimaryKey]
        public string Key { get; set; }

        public int Value { get; set; }
    }
}
