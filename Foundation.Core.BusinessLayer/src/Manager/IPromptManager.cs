namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Implemented by the UI: shows the rate-the-app dialog.
    /// </summary>
    public interface IPromptManager
    {
        void InvokeRateTheAppPrompt(object screenReference);
    }
}
