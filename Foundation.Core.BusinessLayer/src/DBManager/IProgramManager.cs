using Foundation.Core.BusinessLayer.DataStructures;

namespace Foundation.Core.BusinessLayer.DBManager
{
    /// <summary>
    /// Looks up the description of a hearing-instrument program number.
    /// </summary>
    public interface IProgramManager
    {
        /// <summary>
        /// Never null: an unknown program has the label EnumProgramMode.None.
        /// </summary>
        Program GetProgram(int programNumber);
    }
}
