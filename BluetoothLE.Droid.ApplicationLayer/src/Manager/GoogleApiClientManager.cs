/*
 * Owns one lazily built Google API client for the Activity Recognition API and reports its
 * connection callbacks as .NET events. GetApiClient builds the client on first use.
 * ConnectApiClient and DisconnectApiClient act on the built client, so GetApiClient must have run
 * first. The three callbacks forward to the matching event and drop their arguments.
 */
using System;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.OS;
using Foundation.Core.BusinessLayer.Configuration;


namespace BluetoothLE.Droid.ApplicationLayer.Manager
{
    /// <summary>
    /// Extends Java.Lang.Object so the instance can be passed to the builder as a Java connection
    /// listener.
    /// </summary>
    public  class GoogleApiClientManager : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {

        private GoogleApiClient _apiClient;

        public event EventHandler ClientConnected;

        public event EventHandler ClientConnectionFailed;

        public event EventHandler ClientConnectionSuspended;

        public bool IsApiClientBuilt()
        {
            return _apiClient != null;
        }

        public GoogleApiClient GetApiClient()
        {
            return _apiClient ?? BuildGoogleApiClient();

        }
        public void ConnectApiClient()
        {
            _apiClient.Connect();

        }

        public void DisconnectApiClient()

        {

            _apiClient.Disconnect();

        }

        private GoogleApiClient BuildGoogleApiClient()
        {
            _apiClient = new GoogleApiClient.Builder(AppData.Context).AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .AddApi(ActivityRecognition.API)
                .Build();

            return _apiClient;
        }



        public void OnConnected(Bundle connectionHint)

        {
            ClientConnected?.Invoke(this, new EventArgs());
        }



        public void OnConnectionFailed(ConnectionResult result)

        {
            ClientConnectionFailed?.Invoke(this, new EventArgs());

        }



        public void OnConnectionSuspended(int cause)

        {
            ClientConnectionSuspended?.Invoke(this, new EventArgs());

        }
    }
}
