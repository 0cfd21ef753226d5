// Stand-in for the app's version backend: serves the published version text over HTTP on 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace VersionBackend
{
    /// <summary>
    /// Answers every GET on its URL with the version text it was given, until disposed.
    /// </summary>
    public sealed class VersionServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _body;

        public VersionServer(string version)
        {
            _body = Encoding.UTF8.GetBytes(version);
            Url = new Uri("http://127.0.0.1:" + GetFreePort() + "/");
            _listener.Prefixes.Add(Url.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public Uri Url { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }

                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = _body.Length;
                context.Response.OutputStream.Write(_body, 0, _body.Length);
                context.Response.Close();
            }
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
