namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Whether the app is in the foreground or the background.
    /// </summary>
    public enum EnumAppState
    {
        Foreground = 0,
        Background = 1
    }
}
