/*
 * Wraps an EmbedIO web server bound to one URL prefix that serves the local HTTP folder under
 * /public/ with content caching. Subscribers to the static Setup event can extend or replace the
 * server before Start launches it, and Start succeeds only once per instance because Server is
 * never cleared.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using EmbedIO;
using EmbedIO.Files;
using System;

namespace LanvaTor.Server.Http
{
    public class HttpServer
    {
        public static event Func<HttpServer, WebServer, WebServer> Setup;

        public HttpServer(SvManager svManager, string url)
        {
            SvManager = svManager;
            Url = url;
        }

        public SvManager SvManager { get; }
        public WebServer Server { get; private set; }
        public string Url { get; }

        public bool Start()
        {
            if (Server != null)
            {
                return false;
            }

            Server = SetupWebServer();

            Server.Start();
            return true;
        }

        private WebServer SetupWebServer()
        {
            var server = new WebServer(options => options
                    .WithUrlPrefix(Url)
                    .WithMode(HttpListenerMode.EmbedIO))
                .WithStaticFolder("/public/", Paths.localHttp, true, module => module
                    .WithContentCaching(true));
            // With several Setup handlers, each receives the same server and only the last
            // handler's return value is used.
            return Setup?.Invoke(this, server) ?? server;
        }
    }
}
