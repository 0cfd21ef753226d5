// Stand-in for Mono.Android's Android.Net: network state of the stand-in host, and URIs.
using Android.Host;

namespace Android.Net
{
    /// <summary>Answers the host's network state.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo[] GetAllNetworkInfo()
        {
            return new[] { new NetworkInfo(AndroidHost.NetworkConnected ? NetworkInfo.State.Connected : NetworkInfo.State.Disconnected) };
        }
    }

    /// <summary>State of one network.</summary>
    public class NetworkInfo : Java.Lang.Object
    {
        private readonly State _state;

        internal NetworkInfo(State state)
        {
            _state = state;
        }

        public State GetState() => _state;

        /// <summary>Network states; each value is a single instance.</summary>
        public sealed class State : Java.Lang.Object
        {
            public static State Connected { get; } = new State();

            public static State Disconnected { get; } = new State();
        }
    }

    /// <summary>A URI.</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public abstract string Scheme { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString);

        private sealed class StringUri : Uri
        {
            private readonly string _text;

            public StringUri(string text)
            {
                _text = text;
            }

            public override string Scheme => _text.Contains(":") ? _text.Substring(0, _text.IndexOf(':')) : null;

            public override string ToString() => _text;
        }
    }
}
