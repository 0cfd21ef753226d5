namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Platform the app runs on.
    /// </summary>
    public enum EnumPlatform
    {
        Android = 0,
        IOS = 1
    }
}
