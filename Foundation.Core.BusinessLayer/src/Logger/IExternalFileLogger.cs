namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// Log files in external storage.
    /// </summary>
    public interface IExternalFileLogger
    {
        bool CreateExternalStorageDirectory();

        void WriteToFile(string line);

        bool ClearFileContent();
    }
}
