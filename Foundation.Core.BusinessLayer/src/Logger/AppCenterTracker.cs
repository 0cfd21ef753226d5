using System;
using Microsoft.AppCenter.Crashes;

namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// Hands handled exceptions to App Center Crashes.
    /// </summary>
    public class AppCenterTracker : IAppCenterTracker
    {
        public void TrackEvents(Exception exception)
        {
            Crashes.TrackError(exception);
        }
    }
}
