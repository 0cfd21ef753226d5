namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// The user's rate-the-app choice; None means no choice is stored.
    /// </summary>
    public enum EnumRateTheAppState
    {
        None = 0,
        Rated = 1,
        Declined = 2
    }
}
