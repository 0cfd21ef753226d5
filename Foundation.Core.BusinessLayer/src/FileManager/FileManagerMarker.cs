namespace Foundation.Core.BusinessLayer.FileManager
{
    /// <summary>
    /// Keeps the FileManager namespace present; it holds no file handling yet.
    /// </summary>
    internal static class FileManagerMarker
    {
    }
}
