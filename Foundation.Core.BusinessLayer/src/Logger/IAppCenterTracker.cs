using System;

namespace Foundation.Core.BusinessLayer.Logger
{
    /// <summary>
    /// Reports handled exceptions to App Center.
    /// </summary>
    public interface IAppCenterTracker
    {
        void TrackEvents(Exception exception);
    }
}
