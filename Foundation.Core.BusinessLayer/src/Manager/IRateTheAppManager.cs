namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Counts launches and prompts the user to rate the app.
    /// </summary>
    public interface IRateTheAppManager
    {
        void Initialize();

        object ShowRateTheAppAlert(object screenReference);

        void LaunchStore(object screenReference);
    }
}
