namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// App intent actions; the name is the Android action string, so aliases give the same action.
    /// </summary>
    public enum CustomIntentActions
    {
        ReconnectionPolling = 0,
        ActionStartSessionPhase = 1,
        UpdateConnectionState = ReconnectionPolling
    }
}
