namespace Foundation.Core.BusinessLayer.DataStructures
{
    /// <summary>
    /// A hearing-instrument program as described by the config file.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Kind of the program; compare with the EnumProgramMode values.
        /// </summary>
        public int ProgramNameLabel { get; set; }
    }
}
