using System;

namespace Foundation.Core.BusinessLayer.Manager
{
    /// <summary>
    /// Fetches text from the network.
    /// </summary>
    public interface INetworkDataFetcher
    {
        /// <summary>
        /// Returns the text at the URI, or null on failure.
        /// </summary>
        string Retrieve(Uri uri);
    }
}
