/*
 * Tests run GetHelper and PostHelper against a local EchoServer and check what each side sent and
 * received. The server keeps the body and content type of the latest request, which the POST tests
 * compare with what they sent. GET tests read back the request path, which the server echoes as
 * the body. Failure cases use a "status/N" path or a port found free and left closed, and expect
 * null or false from each helper.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Telemetry.Utils.DataServiceUtils.Client.Request.Tests
{
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own server on
        /// its own port, closed by Dispose.
        /// </summary>
        private readonly EchoServer server = new EchoServer();

        public void Dispose() => server.Dispose();

        [Fact]
        public void GetStringReturnsBody() =>
            Assert.Equal("hello", GetHelper.TryGetStringByHttp(server.Url + "hello"));

        [Fact]
        public void GetByteArrayReturnsBody() =>
            Assert.Equal(Encoding.UTF8.GetBytes("abc"), GetHelper.TryGetByteArrayByHttp(server.Url + "abc"));

        [Fact]
        public void PostByteArraySendsBytes()
        {
            var bytes = new byte[] { 0, 1, 254, 255 };
            Assert.True(PostHelper.TryPostByteArrayByHttp(server.Url, bytes));
            Assert.Equal(bytes, server.Received);
        }

        [Fact]
        public void PostContentSendsContent()
        {
            Assert.True(PostHelper.TryPostContentByHttp(server.Url, new StringContent("{}", Encoding.UTF8, "application/json")));
            Assert.Equal("{}", Encoding.UTF8.GetString(server.Received));
            Assert.Equal("application/json; charset=utf-8", server.ReceivedType);
        }

        [Fact]
        public void PostContentReadsReply()
        {
            // A POST echoes its body, so the reply read back equals the "ping" sent.
            Assert.True(PostHelper.TryPostContentByHttp(server.Url, new StringContent("ping"), out var response_content));
            Assert.Equal("ping", response_content);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NonSuccessStatusOrClosedPortGivesNullOrFalse(bool closedPort)
        {
            // The false case asks for "status/404", which the server answers with 404; the true
            // case uses a port nothing listens on.
            var uri = closedPort ? $"http://127.0.0.1:{EchoServer.FreePort()}/" : server.Url + "status/404";
            Assert.Null(GetHelper.TryGetStringByHttp(uri));
            Assert.Null(GetHelper.TryGetByteArrayByHttp(uri));
            Assert.False(PostHelper.TryPostByteArrayByHttp(uri, new byte[] { 1 }));
            Assert.False(PostHelper.TryPostContentByHttp(uri, new StringContent("x")));
            Assert.False(PostHelper.TryPostContentByHttp(uri, new StringContent("x"), out var response_content));
            Assert.Null(response_content);
        }

        [Fact]
        public void NullByteArrayGivesFalse() =>
            Assert.False(PostHelper.TryPostByteArrayByHttp(server.Url, null));

        [Fact]
        public void EmptyBodyGivesEmptyString() =>
            Assert.Equal("", GetHelper.TryGetStringByHttp(server.Url));
    }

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
            // Serve runs on a pool thread so the constructor returns as soon as the listener has
            // started.
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Binding port 0 lets the OS choose an unused port; Stop releases it for the caller to
            // reuse.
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
                    // GetContext blocks until a request arrives and throws once Dispose closes the
                    // listener, which ends the loop.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // Only the latest request is kept, since each request overwrites these.
                Received = body.ToArray();
                ReceivedType = context.Request.ContentType;
                // Example: "/status/404" becomes "status/404".
                var path = context.Request.Url.AbsolutePath.Substring(1);
                var reply = context.Request.HttpMethod == "POST" ? Received : Encoding.UTF8.GetBytes(path);
                // Substring(7) skips "status/", so "status/404" yields status 404.
                context.Response.StatusCode = path.StartsWith("status/") ? int.Parse(path.Substring(7)) : 200;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
