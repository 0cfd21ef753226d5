// Stand-in for the Google Play services bindings (Android.Gms.*): API client, activity recognition and location settings run by the stand-in host.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Host;
using Android.OS;

namespace Android.Gms.Common
{
    /// <summary>Why a connection failed.</summary>
    public class ConnectionResult : Java.Lang.Object
    {
        public const int ServiceMissing = 1;

        public ConnectionResult(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>An API a client can use.</summary>
    public class Api : Java.Lang.Object
    {
    }

    public class CommonStatusCodes
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
        public const int Error = 13;
    }

    /// <summary>Outcome of a Play services call.</summary>
    public class Statuses : Java.Lang.Object
    {
        public Statuses(int statusCode, string statusMessage = null)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public int StatusCode { get; }

        public string StatusMessage { get; }

        public bool IsSuccess => StatusCode <= 0;
    }

    /// <summary>A client of Play services; it connects to the host asynchronously.</summary>
    public class GoogleApiClient : Java.Lang.Object
    {
        private readonly List<IConnectionCallbacks> _connectionCallbacks;
        private readonly List<IOnConnectionFailedListener> _failedListeners;

        private GoogleApiClient(Builder builder)
        {
            _connectionCallbacks = builder.ConnectionCallbacks;
            _failedListeners = builder.FailedListeners;
        }

        public bool IsConnected { get; private set; }

        /// <summary>Later, on the main thread: OnConnected when the host has Play services, else OnConnectionFailed.</summary>
        public void Connect()
        {
            MainThread.Post(() =>
            {
                if (IsConnected)
                {
                    return;
                }
                if (!AndroidHost.PlayServicesAvailable)
                {
                    _failedListeners.ForEach(l => l.OnConnectionFailed(new ConnectionResult(ConnectionResult.ServiceMissing)));
                    return;
                }
                IsConnected = true;
                _connectionCallbacks.ForEach(c => c.OnConnected(null));
            });
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        internal void Suspend(int cause)
        {
            IsConnected = false;
            MainThread.Post(() => _connectionCallbacks.ForEach(c => c.OnConnectionSuspended(cause)));
        }

        /// <summary>Collects the listeners and APIs of a client.</summary>
        public class Builder
        {
            internal readonly List<IConnectionCallbacks> ConnectionCallbacks = new List<IConnectionCallbacks>();
            internal readonly List<IOnConnectionFailedListener> FailedListeners = new List<IOnConnectionFailedListener>();

            public Builder(Context context)
            {
            }

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
            {
                ConnectionCallbacks.Add(listener);
                return this;
            }

            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
            {
                FailedListeners.Add(listener);
                return this;
            }

            /// <summary>
            /// The api argument is ignored in this stub, so a client works with any API. In Play
            /// services, a client can only use the APIs added to its builder.
            /// </summary>
            public Builder AddApi(Api api)
            {
                return this;
            }

            /// <summary>A client that is not connected yet.</summary>
            public GoogleApiClient Build()
            {
                var client = new GoogleApiClient(this);
                lock (AndroidHost.ApiClients)
                {
                    AndroidHost.ApiClients.Add(client);
                }
                return client;
            }
        }

        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);

            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }
    }
}

namespace Android.Gms.Location
{
    public static class ActivityRecognition
    {
        public static Api API { get; } = new Api();

        public static IActivityRecognitionApi ActivityRecognitionApi { get; } = new RecognitionApi();

        private sealed class RecognitionApi : IActivityRecognitionApi
        {
        }
    }

    public interface IActivityRecognitionApi
    {
    }

    public static class IActivityRecognitionApiExtensions
    {
        /// <summary>Registers the pending intent for the activities the host reports (AndroidHost.ReportActivity).</summary>
        public static Task<Statuses> RequestActivityUpdatesAsync(this IActivityRecognitionApi api, GoogleApiClient client,
            long detectionIntervalMillis, PendingIntent callbackIntent)
        {
            // detectionIntervalMillis is ignored in this stub: updates come only when the host
            // calls AndroidHost.ReportActivity. Play services uses the interval as a hint for how
            // often to deliver detections.
            var status = Answer(client);
            if (status.IsSuccess)
            {
                lock (AndroidHost.ActivityUpdates)
                {
                    AndroidHost.ActivityUpdates.Remove(callbackIntent);
                    AndroidHost.ActivityUpdates.Add(callbackIntent);
                }
            }
            return Task.FromResult(status);
        }

        /// <summary>Stops the updates for the pending intent.</summary>
        public static Task<Statuses> RemoveActivityUpdatesAsync(this IActivityRecognitionApi api, GoogleApiClient client,
            PendingIntent callbackIntent)
        {
            var status = Answer(client);
            if (status.IsSuccess)
            {
                lock (AndroidHost.ActivityUpdates)
                {
                    AndroidHost.ActivityUpdates.Remove(callbackIntent);
                }
            }
            return Task.FromResult(status);
        }

        private static Statuses Answer(GoogleApiClient client)
        {
            if (client == null || !client.IsConnected)
            {
                return new Statuses(CommonStatusCodes.Error, "GoogleApiClient is not connected yet.");
            }
            int code = AndroidHost.ActivityRecognitionStatusCode;
            return new Statuses(code, code == CommonStatusCodes.Success ? null : "Activity recognition failed with status " + code);
        }
    }

    /// <summary>An activity and how sure the detection is (0-100).</summary>
    public class DetectedActivity : Java.Lang.Object
    {
        public const int InVehicle = 0;
        public const int OnBicycle = 1;
        public const int OnFoot = 2;
        public const int Still = 3;
        public const int Unknown = 4;
        public const int Tilting = 5;
        public const int Walking = 7;
        public const int Running = 8;

        public DetectedActivity(int activityType, int confidence)
        {
            Type = activityType;
            Confidence = confidence;
        }

        public int Type { get; }

        public int Confidence { get; }
    }

    /// <summary>The activities detected at one time, carried by the intent delivered to the service.</summary>
    public class ActivityRecognitionResult : Java.Lang.Object
    {
        internal const string ExtraName = "com.google.android.location.internal.EXTRA_ACTIVITY_RESULT";

        public ActivityRecognitionResult(IList<DetectedActivity> probableActivities, long time, long elapsedRealtimeMillis)
        {
            ProbableActivities = probableActivities;
            Time = time;
            ElapsedRealtimeMillis = elapsedRealtimeMillis;
        }

        public IList<DetectedActivity> ProbableActivities { get; }

        public long Time { get; }

        public long ElapsedRealtimeMillis { get; }

        /// <summary>The activity with the highest confidence.</summary>
        public DetectedActivity MostProbableActivity
        {
            get
            {
                DetectedActivity best = null;
                foreach (var activity in ProbableActivities)
                {
                    if (best == null || activity.Confidence > best.Confidence)
                    {
                        best = activity;
                    }
                }
                return best;
            }
        }

        /// <summary>The result the intent carries, or null.</summary>
        public static ActivityRecognitionResult ExtractResult(Intent intent)
        {
            return intent.GetObjectExtra(ExtraName) as ActivityRecognitionResult;
        }
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();

        public static ISettingsApi SettingsApi { get; } = new Settings();

        private sealed class Settings : ISettingsApi
        {
        }
    }

    public interface ISettingsApi
    {
    }

    public static class ISettingsApiExtensions
    {
        /// <summary>Answers the host's location setting: on = Success, off = ResolutionRequired, null = SettingsChangeUnavailable.</summary>
        public static Task<LocationSettingsResult> CheckLocationSettingsAsync(this ISettingsApi api, GoogleApiClient client,
            LocationSettingsRequest request)
        {
            // The request is ignored in this stub. The code depends only on the client's
            // connection and the host's single location setting, while Play services checks the
            // settings that the given location requests need.
            int code = client == null || !client.IsConnected ? CommonStatusCodes.Error
                : AndroidHost.LocationEnabled == null ? LocationSettingsStatusCodes.SettingsChangeUnavailable
                : AndroidHost.LocationEnabled.Value ? LocationSettingsStatusCodes.Success
                : LocationSettingsStatusCodes.ResolutionRequired;
            return Task.FromResult(new LocationSettingsResult(new Statuses(code)));
        }
    }

    public class LocationSettingsStatusCodes : CommonStatusCodes
    {
        public const int SettingsChangeUnavailable = 8502;
    }

    /// <summary>Outcome of a location settings check.</summary>
    public class LocationSettingsResult : Java.Lang.Object
    {
        public LocationSettingsResult(Statuses status)
        {
            Status = status;
        }

        public Statuses Status { get; }
    }

    /// <summary>How often and how precisely locations are wanted.</summary>
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        public long Interval { get; private set; }

        public long FastestInterval { get; private set; }

        public int Priority { get; private set; }

        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }

        public LocationRequest SetFastestInterval(long millis)
        {
            FastestInterval = millis;
            return this;
        }

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }
    }

    /// <summary>The location requests whose settings are checked.</summary>
    public class LocationSettingsRequest : Java.Lang.Object
    {
        private LocationSettingsRequest(List<LocationRequest> requests)
        {
            Requests = requests;
        }

        public IList<LocationRequest> Requests { get; }

        public class Builder
        {
            private readonly List<LocationRequest> _requests = new List<LocationRequest>();

            public Builder AddLocationRequest(LocationRequest request)
            {
                _requests.Add(request);
                return this;
            }

            public LocationSettingsRequest Build() => new LocationSettingsRequest(_requests);
        }
    }
}
