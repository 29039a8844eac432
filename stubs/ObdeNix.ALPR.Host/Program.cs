// Stand-in for the ALPR application that hosts the web server (cameras, recognition engine,
// master sync). It is not rebuilt here: it starts the server and answers every wrapper message
// with what the server handed on, so that a client sees it.
using System;
using System.Threading;
using ObdeNix.ALPR.WebServer;
using ObdeNix.Common.Base;
using ObdeNix.Common.Controllers;
using ObdeNix.WebServer.Core;

namespace ObdeNix.ALPR.Host
{
    class Program
    {
        /// <summary>
        /// Usage: ObdeNix.ALPR.Host.exe [port] [ftp address]
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            if (args.Length > 1)
            {
                FTPController.Instance.ServerAddress = args[1];
            }

            SimpleHttpServer.NewClientRequest += (sender, path) => Console.WriteLine(path);
            MyHttpServer.Instance.Start(port, (message, data) => new APIResponse(true, message.ToString()) { Data = data });
            Console.WriteLine("Listening on " + MyHttpServer.Instance.GetWebServerAddress());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
