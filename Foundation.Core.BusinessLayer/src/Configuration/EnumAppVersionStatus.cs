namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Outcome of the app version check against the published version.
    /// </summary>
    public enum EnumAppVersionStatus
    {
        Unknown = 0,
        UpToDate = 1,
        UpdateAvailable = 2
    }
}
