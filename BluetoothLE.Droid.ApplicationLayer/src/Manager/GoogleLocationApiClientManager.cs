using System;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.OS;
using BluetoothLE.Droid.ApplicationLayer.Uitilities;
using Foundation.Core.BusinessLayer.Configuration;
using Java.Lang;

namespace BluetoothLE.Droid.ApplicationLayer.Manager
{
    /// <summary>
    /// Reports whether device location is on, off or unknown through
    /// LocationStatusResultEventHandler, connecting to Google Play Services first when needed.
    /// </summary>
    public interface IGoogleLocationApiClientManager
    {
        event EventHandler<CustomEventArguments> LocationStatusResultEventHandler;

        void ConnectToLocationStatusApi();

        void DisconnectToLocationStatusApi();
    }

    public class GoogleLocationApiClientManager : Java.Lang.Object, IGoogleLocationApiClientManager,
        GoogleApiClient.IConnectionCallbacks,
        GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// Milliseconds to wait after a connect attempt before reporting Unknown, so a listener
        /// gets an answer even if the client never connects.
        /// </summary>
        private const int LocationStatusResultTimeout = 5000;
        /// <summary>
        /// 6 hours in milliseconds (1000 * 60 * 60 * 6 = 21,600,000), well inside int range; the
        /// request only feeds the settings check and is never used for updates.
        /// </summary>
        private const int UpdateInterval = 1000 * 60 * 60 * 6;
        /// <summary>
        /// 3 hours in milliseconds (10,800,000).
        /// </summary>
        private const int FastestUpdateInterval = 1000 * 60 * 60 * 3;

        private GoogleApiClient _apiClient;
        private Handler _handler;
        private LocationRequest _locationRequest;

        private LocationSettingsRequest _locationSettingsRequest;
        public event EventHandler<CustomEventArguments> LocationStatusResultEventHandler;

        /// <summary>
        ///     Connects to the location status API.
        /// </summary>
        public void ConnectToLocationStatusApi()
        {
            // An already connected client can be queried at once; otherwise the check runs from
            // OnConnected once the connection is made.
            if (IsApiConnected())
            {
                CheckLocationSettings();
            }
            else
            {
                // The settings request is built from _locationRequest, so the request has to exist
                // before BuildLocationSettingsRequest runs. A client still connecting from an
                // earlier call is disconnected before it is replaced.
                _apiClient?.Disconnect();
                BuildLocationApi();
                CreateLocationRequest();
                BuildLocationSettingsRequest();
                ConnectApiClient();
            }
        }

        /// <summary>
        ///     Disconnect from the location status API.
        /// </summary>
        public void DisconnectToLocationStatusApi()
        {
            _apiClient?.Disconnect();
        }

        private bool IsApiConnected()
        {
            return _apiClient != null && _apiClient.IsConnected;
        }

        private void ConnectApiClient()
        {
            // The timeout is armed before Connect, so an Unknown result also follows a failed or
            // suspended connection, whose callbacks do nothing. The timeout of an earlier call is
            // removed, so only one Unknown result can follow.
            _handler?.RemoveCallbacksAndMessages(null);
            _handler = new Handler();
            _handler.PostDelayed(() =>
            {
                LocationStatusResultEventHandler?.Invoke(this, new CustomEventArguments(LocationStatus.Unknown, null));
                // The handler disposes itself after firing; a result from CheckLocationSettings
                // removes this timeout first, before it runs. It is dropped with it, so a later
                // call does not reach the disposed handler.
                _handler.Dispose();
                _handler = null;
            }, LocationStatusResultTimeout);
            _apiClient?.Connect();
        }

        private void BuildLocationApi()
        {
            _apiClient = new GoogleApiClient.Builder(AppData.Context)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .AddApi(LocationServices.API)
                .Build();
        }

        protected void BuildLocationSettingsRequest()
        {
            var builder = new LocationSettingsRequest.Builder();
            builder.AddLocationRequest(_locationRequest);
            _locationSettingsRequest = builder.Build();
        }

        private void CreateLocationRequest()
        {
            _locationRequest = new LocationRequest();
            _locationRequest.SetInterval(UpdateInterval);
            _locationRequest.SetFastestInterval(FastestUpdateInterval);
            _locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
        }

        /// <summary>
        ///     Checks the location settings. This api only tells if device location is on or off. It doesn't tell if apk location
        ///     is ON.
        /// </summary>
        private async void CheckLocationSettings()
        {
            var result = await LocationServices.SettingsApi.CheckLocationSettingsAsync(_apiClient,
                _locationSettingsRequest);
            // Removing the pending timeout keeps it from also raising an Unknown result after a
            // real one.
            _handler?.RemoveCallbacksAndMessages(null);
            switch (result.Status.StatusCode)
            {
                case LocationSettingsStatusCodes.Success:
                    LocationStatusResultEventHandler?.Invoke(this,
                        new CustomEventArguments(LocationStatus.On, result));
                    break;
                case LocationSettingsStatusCodes.ResolutionRequired:
                    LocationStatusResultEventHandler?.Invoke(this,
                        new CustomEventArguments(LocationStatus.Off, result));
                    break;
                // The settings cannot be changed from a dialog on this device, so on or off cannot
                // be told.
                case LocationSettingsStatusCodes.SettingsChangeUnavailable:
                    LocationStatusResultEventHandler?.Invoke(this,
                        new CustomEventArguments(LocationStatus.Unknown, result));
                    break;
                default:
                    LocationStatusResultEventHandler?.Invoke(this,
                        new CustomEventArguments(LocationStatus.Unknown, result));
                    break;
            }
        }

        public void OnConnected(Bundle connectionHint)
        {
            CheckLocationSettings();
        }

        public void OnConnectionSuspended(int cause)
        {
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
        }
    }
}
