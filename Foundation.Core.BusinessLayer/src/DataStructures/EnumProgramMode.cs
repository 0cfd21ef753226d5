namespace Foundation.Core.BusinessLayer.DataStructures
{
    /// <summary>
    /// Program name labels of the config file; other label values are program kinds the app does
    /// not act on.
    /// </summary>
    public enum EnumProgramMode
    {
        None = 0,
        SimpleProgram = 1,
        AdvancedProgram = 2
    }
}
