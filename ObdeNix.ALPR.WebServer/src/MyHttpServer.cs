/*
 * A single shared HTTP server that routes every request through Route.Process and holds
 * WrapperFunc, the host callback the controllers use to reach application logic. Start stores the
 * callback and then starts listening on the given port.
 */
using System;
using System.Net;
using ObdeNix.WebServer.Core;
using ObdeNix.WebServer.Core.Base;

namespace ObdeNix.ALPR.WebServer
{
    public class MyHttpServer : SimpleHttpServer
    {
        public Func<Base.WRAPPER_MESSAGE_ENUM, string, ObdeNix.Common.Base.APIResponse> WrapperFunc;

        private static MyHttpServer _instance;

        public void Start(int port, Func<Base.WRAPPER_MESSAGE_ENUM, string, ObdeNix.Common.Base.APIResponse> wrapperFunc)
        {
            // A null argument keeps any callback already set instead of clearing it.
            if (wrapperFunc != null)
                WrapperFunc = wrapperFunc;
            base.Start(port);
        }

        protected override FQHttpResponse ProcessRequest(HttpListenerContext context)
        {
            // All routing decisions live in Route; this override only delegates.
            return Route.Process(context);
        }

        public static MyHttpServer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MyHttpServer();
                }
                return _instance;
            }
        }
    }
}
