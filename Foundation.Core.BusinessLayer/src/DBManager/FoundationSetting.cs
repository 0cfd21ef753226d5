using SQLite;

namespace Foundation.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// One row of the settings table: the setting name and its value as invariant text (null allowed).
    /// </summary>
    public class FoundationSetting
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
