using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Telemetry.Utils.DataServiceUtils.Client.Request.Tests
{
    /// <summary>
    /// Test HTTP server on 127.0.0.1: a path "status/N" answers status N, a POST echoes its body,
    /// a GET answers with its own path as text.
    /// </summary>
    public sealed class EchoServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }
        public byte[] Received { get; private set; }
        public string ReceivedType { get; private set; }

        public EchoServer()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                Received = body.ToArray();
                ReceivedType = context.Request.ContentType;
                var path = context.Request.Url.AbsolutePath.Substring(1);
                var reply = context.Request.HttpMethod == "POST" ? Received : Encoding.UTF8.GetBytes(path);
                context.Response.StatusCode = path.StartsWith("status/") ? int.Parse(path.Substring(7)) : 200;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
