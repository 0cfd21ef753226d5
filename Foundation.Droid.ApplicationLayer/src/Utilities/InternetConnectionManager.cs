/*
 * Reports whether any network known to Android's ConnectivityManager is in the Connected state,
 * looked up through the shared application context.
 */
using Android.Content;
using Android.Net;
using Foundation.Core.BusinessLayer.Utilities;
using Foundation.Core.BusinessLayer.Configuration;

namespace Foundation.Droid.ApplicationLayer.Utilities
{
    public class InternetConnectionManager : IInternetConnectionManager
    {
        public bool IsInternetConnected()
        {
            var connectivityManager = (ConnectivityManager)AppData.Context.GetSystemService(Context.ConnectivityService);
            // A null manager or null network list falls through to false, and the first connected
            // network ends the scan.
            NetworkInfo[] info = connectivityManager?.GetAllNetworkInfo();

            if (info != null)
            {
                foreach (var networkInfo in info)
                {
                    if (networkInfo.GetState() == NetworkInfo.State.Connected)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
