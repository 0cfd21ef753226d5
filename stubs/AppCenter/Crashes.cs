// Stand-in for Microsoft App Center's Microsoft.AppCenter.Crashes.Crashes: prints each tracked error to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Receives handled errors; there is no backend, so they go to the console.
    /// </summary>
    public static class Crashes
    {
        /// <summary>
        /// Reports a handled error with optional properties.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string details = properties == null ? string.Empty : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.WriteLine("AppCenter Crashes : " + exception.GetType().Name + " : " + exception.Message + details);
        }
    }
}
