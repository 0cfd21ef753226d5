namespace Foundation.Core.BusinessLayer.Utilities
{
    /// <summary>
    /// Network connectivity of the platform.
    /// </summary>
    public interface IInternetConnectionManager
    {
        bool IsInternetConnected();
    }
}
