/*
 * Runs a minimal HTTP server on an HttpListener: Start stores the port, stops any earlier
 * instance, then listens on every host name for that port from a background thread that waits for
 * each pending accept to complete before starting the next. Each accepted context goes through
 * ClientConnection, which adds CORS headers, raises the static NewClientRequest event, asks the
 * overridable ProcessRequest for an FQHttpResponse and hands it to Response. Response writes
 * status and headers, then either an in-memory body or a file, honouring a single byte range for
 * files when AcceptRanges is "bytes". Routing comes from overriding ProcessRequest, which
 * otherwise answers 404.
 */
using ObdeNix.WebServer.Core.Base;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ObdeNix.WebServer.Core
{
    public class SimpleHttpServer
    {
        #region Property

        /// <summary>
        /// Thread control listen client request
        /// </summary>
        private Thread _serverThread;

        /// <summary>
        /// Instance listen of web server
        /// </summary>
        private HttpListener _listener;

        /// <summary>
        /// Http server port
        /// </summary>
        private int _port;

        /// <summary>
        /// Http server running state
        /// </summary>
        public bool isRunning;

        /// <summary>
        /// Filled once by the constructor with the first IPv4 address of the host and not refreshed
        /// later.
        /// </summary>
        public string LocalIPV4;

        /// <summary>
        /// Http server port
        /// </summary>
        public int Port { get { return _port; } }

        #endregion Property

        #region Event

        /// <summary>
        /// Event newclient request
        /// </summary>
        public static event EventHandler<string> NewClientRequest;

        #endregion Event

        #region Init

        /// <summary>
        /// Construction resolves the host's addresses immediately, so it throws when the host has
        /// no IPv4 address.
        /// </summary>
        public SimpleHttpServer()
        {
            LocalIPV4 = GetLocalIPAddress();
        }

        /// <summary>
        /// Get local ipv4 address
        /// </summary>
        /// <returns></returns>
        protected string GetLocalIPAddress()
        {
            // Returns the first InterNetwork (IPv4) entry in the host's address list; IPv6 entries
            // are skipped, and an exception is thrown when none is IPv4.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("Cannot get local ip address, please connect to another network");
        }

        /// <summary>
        /// Get server address
        /// </summary>
        /// <returns></returns>
        public string GetWebServerAddress()
        {
            return string.Format("http://{0}:{1}", GetLocalIPAddress(), _port);
        }

        #endregion

        #region Http method

        /// <summary>
        /// Start web server
        /// </summary>
        /// <param name="port"></param>
        public void Start(int port)
        {
            // The port is stored before Stop so a restart binds to the new port; Stop tears down
            // any earlier listener and thread so calling Start twice does not leave two of them
            // running.
            this._port = port;
            Stop();
            StartWebServer();
        }

        /// <summary>
        /// Start web server
        /// </summary>
        private void StartWebServer()
        {
            try
            {
                _listener = new HttpListener();
                _listener.IgnoreWriteExceptions = true;
                // The "+" wildcard binds the prefix to every host name on this port.
                _listener.Prefixes.Add("http://+:" + _port + "/");
                _listener.Start();
                // The flag must be true before the thread starts, otherwise Listen's loop would
                // exit at once.
                this.isRunning = true;
                _serverThread = new Thread(new ThreadStart(Listen));
                // A background thread does not keep the process alive on exit.
                _serverThread.IsBackground = true;
                _serverThread.Start();
            }
            catch (Exception ex)
            {
                // Start failures are rethrown as a plain Exception carrying the inner exception's
                // message when present, else the outer one; the original exception object is not
                // kept.
                if (ex.InnerException != null)
                {
                    throw new Exception("Application is running: " + ex.InnerException.Message + "!");
                }
                else
                {
                    throw new Exception("Application is running: " + ex.Message + "!");
                }
            }
        }

        /// <summary>
        /// Stop web server
        /// </summary>
        public void Stop()
        {
            // Clearing the flag first lets the Listen loop end at its next check before the thread
            // and listener are torn down.
            this.isRunning = false;

            if (_serverThread != null && _serverThread.IsAlive)
            {
                try
                {
                    _serverThread.Abort();
                }
                catch { }
            }

            // The listener is only stopped, closed and nulled while it is still listening; errors
            // while stopping are swallowed so Stop can be called at any time.
            if (_listener != null && _listener.IsListening)
            {
                try
                {
                    _listener.Stop();
                    _listener.Close();
                    _listener = null;
                }
                catch { }
            }
        }

        #endregion Http method

        #region Handler request

        /// <summary>
        /// Listen client request
        /// </summary>
        private void Listen()
        {
            // Each pass starts one asynchronous accept and blocks until it completes; the request
            // itself is handled in the ClientConnection callback, so the next accept can start
            // while earlier requests are still being answered. Exceptions are ignored and the loop
            // rechecks isRunning.
            while (isRunning)
            {
                try
                {
                    var contextReq = _listener.BeginGetContext(ClientConnection, _listener);
                    contextReq.AsyncWaitHandle.WaitOne();
                }
                catch { }
            }
        }

        /// <summary>
        /// Handle request
        /// </summary>
        /// <param name="res"></param>
        private void ClientConnection(IAsyncResult res)
        {
            // If EndGetContext fails, context stays null and nothing is sent, as there is no
            // connection to answer.
            HttpListenerContext context = null;
            FQHttpResponse response = null;
            try
            {
                var listener = (HttpListener)res.AsyncState;
                context = listener.EndGetContext(res);

                // OPTIONS and POST requests get allowed headers, methods GET and POST, and a
                // preflight cache time of 1728000 seconds (20 days); every request gets
                // Access-Control-Allow-Origin "*".
                if (context.Request.HttpMethod == "OPTIONS" || context.Request.HttpMethod == "POST")
                {
                    context.Response.AddHeader("Access-Control-Allow-Headers", "Content-Type, Accept, X-Requested-With");
                    context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST");
                    context.Response.AddHeader("Access-Control-Max-Age", "1728000");
                }
                context.Response.AppendHeader("Access-Control-Allow-Origin", "*");

                // The static event is shared by all server instances and is raised for every
                // request with only the URL path, before routing.
                NewClientRequest?.Invoke(this, context.Request.Url.AbsolutePath);
                response = ProcessRequest(context);
            }
            catch (Exception ex)
            {
                // Any exception from event handlers or ProcessRequest becomes a 500 response whose
                // body is the exception message.
                response = FQHttpResponse.ServerError(ex.Message);
            }
            finally
            {
                if (context != null)
                {
                    Response(context, response);
                }
            }
        }

        /// <summary>
        /// Process client request
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected virtual FQHttpResponse ProcessRequest(HttpListenerContext context)
        {
            // Default routing answers 404 for every path; overrides map requests to responses.
            return FQHttpResponse.NotFound();
        }

        /// <summary>
        /// Send respone to client
        /// </summary>
        /// <param name="context"></param>
        /// <param name="response"></param>
        private void Response(HttpListenerContext context, FQHttpResponse response)
        {
            try
            {
                // When the response or its ContentType is null, the request's own content type is
                // echoed back.
                context.Response.ContentType = response?.ContentType ?? context.Request.ContentType;
                if (response != null)
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    // Without an explicit description the enum name is used, e.g. "NotFound" for
                    // 404.
                    context.Response.StatusDescription = response.StatusDesc == null ? response.StatusCode.ToString() : response.StatusDesc;
                    context.Response.ContentEncoding = Encoding.UTF8;

                    // The Date header is only added together with Last-Modified.
                    if (response.LastModifier != null)
                    {
                        context.Response.AddHeader("Date", DateTime.Now.ToString("r"));
                        context.Response.AddHeader("Last-Modified", response.LastModifier);
                    }

                    if (response.AcceptRanges != null)
                    {
                        context.Response.AddHeader("Accept-Ranges", response.AcceptRanges);
                    }

                    // An in-memory body is written whole with its exact length; an empty array
                    // sends no body.
                    if (response.Data != null && response.Data.Length > 0)
                    {
                        try
                        {
                            context.Response.ContentLength64 = response.Data.Length;
                            context.Response.OutputStream.Write(response.Data, 0, response.Data.Length);
                            context.Response.OutputStream.Flush();
                        }
                        catch (Exception)
                        {
                            context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                        }
                    }

                    if (response.FileName != null)
                    {
                        try
                        {
                            using (Stream stream = new FileStream(response.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                long start, end;
                                // The Range header is only consulted when the response declares
                                // "bytes" ranges; otherwise ParseRange returns false and the whole
                                // file is sent with the status already set.
                                if (ParseRange(response.AcceptRanges == "bytes" ? context.Request.Headers["Range"] : null, stream.Length, out start, out end))
                                {
                                    var status = start < stream.Length ? HttpStatusCode.PartialContent : HttpStatusCode.RequestedRangeNotSatisfiable;
                                    context.Response.StatusCode = (int)status;
                                    context.Response.StatusDescription = status.ToString();
                                    context.Response.AddHeader("Content-Range", start < stream.Length ? $"bytes {start}-{end}/{stream.Length}" : "bytes */" + stream.Length);
                                    start = Math.Min(start, stream.Length);
                                    stream.Seek(start, SeekOrigin.Begin);
                                }
                                // The count includes both ends: for length 1000 and
                                // "bytes=200-499", left is 300.
                                long left = end - start + 1;
                                context.Response.ContentLength64 = left;
                                var buffer = new byte[16 * 1024];
                                int read;
                                // Copies in 16 KiB chunks, never reading more than remains, and
                                // stops early if the file ends first.
                                while (left > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                                {
                                    context.Response.OutputStream.Write(buffer, 0, read);
                                    left -= read;
                                }
                                stream.Close();
                                context.Response.OutputStream.Flush();
                            }
                        }
                        catch (Exception)
                        {
                            context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                        }
                    }
                }
                else
                {
                    // A null response from ProcessRequest is answered as 200 with no body.
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                }
                // Closing the output stream and the response completes the reply; errors here are
                // swallowed since the client may already be gone.
                context.Response.OutputStream.Close();
                context.Response.Close();
            }
            catch { }
        }

        /// <summary>
        /// Read one "bytes=start-end", "bytes=start-" or "bytes=-count" range; false (whole file) when there is none or it can't be read
        /// </summary>
        /// <param name="range"></param>
        /// <param name="length"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private static bool ParseRange(string range, long length, out long start, out long end)
        {
            // Defaults describe the whole file, so a caller that gets false still has start 0 and
            // end length-1 to copy.
            start = 0;
            end = length - 1;
            // Only one range is accepted: a header without "bytes=" or containing a comma is
            // rejected.
            var bounds = range != null && range.StartsWith("bytes=") && !range.Contains(",") ? range.Substring(6).Split('-') : null;
            if (bounds == null || bounds.Length != 2)
            {
                return false;
            }

            long from, to;
            var hasFrom = long.TryParse(bounds[0], out from);
            var hasTo = long.TryParse(bounds[1], out to);
            // Form "from-to" needs to >= from and caps end at the last byte: length 1000,
            // "bytes=0-5000" gives 0..999; form "from-" runs to the end, e.g. "bytes=500-" gives
            // 500..999. The start is not checked against the length here.
            if (hasFrom && (hasTo ? to >= from : bounds[1].Trim() == ""))
            {
                start = from;
                end = hasTo ? Math.Min(to, end) : end;
                return true;
            }
            // Suffix form "-count" takes the last count bytes: length 1000, "bytes=-200" gives
            // 800..999, and a count above the length starts at 0.
            if (!hasFrom && bounds[0].Trim() == "" && hasTo)
            {
                start = Math.Max(0, length - to);
                return true;
            }
            return false;
        }

        #endregion Handler request
    }
}
