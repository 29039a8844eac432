/*
 * Starts the real server once, on a free loopback port, with a wrapper that stores the last
 * message and data it was handed and echoes them back in a successful APIResponse. Tests send
 * requests through Send and read the answers with Text or Api. Test parallelization is turned off
 * for the assembly, because every test shares this one server and the LastMessage and LastData
 * fields.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using ObdeNix.ALPR.WebServer;
using ObdeNix.ALPR.WebServer.Base;
using ObdeNix.Common.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdeNix.ALPR.WebServer.Tests
{
    /// <summary>
    /// The real server on a free loopback port, with a wrapper that records what it is handed
    /// </summary>
    public static class TestServer
    {
        /// <summary>
        /// Overwritten by each request that reaches the host, so it holds only the most recent one.
        /// </summary>
        public static WRAPPER_MESSAGE_ENUM LastMessage;

        public static string LastData;

        /// <summary>
        /// Set by the type initializer, so the first use of any TestServer member starts the
        /// server.
        /// </summary>
        public static readonly int Port = Start();

        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port. The listener is stopped
        /// again so the port can be reused.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static int Start()
        {
            var port = FreePort();
            // The wrapper answers Success true, with the message name as Message and the data
            // string as Data.
            MyHttpServer.Instance.Start(port, (message, data) =>
            {
                LastMessage = message;
                LastData = data;
                return new APIResponse(true, message.ToString()) { Data = data };
            });
            return port;
        }

        /// <summary>
        /// Send a request; POST always carries a body, json when given
        /// </summary>
        public static HttpResponseMessage Send(string method, string pathAndQuery, string json = "", string contentType = "application/json")
        {
            var request = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + Port + pathAndQuery);
            if (method == "POST")
            {
                // Every POST carries a body, even an empty one, with a json content type unless
                // another is given.
                request.Content = new StringContent(json);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }
            // Blocks on the call, so a failed connection is thrown to the test.
            return _client.SendAsync(request).Result;
        }

        public static string Text(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public static APIResponse Api(this HttpResponseMessage response)
        {
            // Data comes back as whatever json gives for an object field, which is a string when
            // the wrapper echoed the data.
            return JsonConvert2.DeserializeObject<APIResponse>(response.Text());
        }
    }
}
