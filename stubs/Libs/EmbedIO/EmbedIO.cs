// Stands in for EmbedIO 3 (WebServer built from its options, WithUrlPrefix, WithMode, WithStaticFolder,
// WithContentCaching, Start): a web server over System.Net.HttpListener that serves a folder's files under a
// base route, 404 for what is not there, with a content type by extension. Both modes use HttpListener.
using EmbedIO.Files;
using Swan.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EmbedIO
{
    public enum HttpListenerMode
    {
        EmbedIO,
        Microsoft
    }

    public sealed class WebServerOptions
    {
        public List<string> UrlPrefixes { get; } = new List<string>();
        public HttpListenerMode Mode { get; set; }
    }

    public static class WebServerOptionsExtensions
    {
        public static WebServerOptions WithUrlPrefix(this WebServerOptions @this, string urlPrefix)
        {
            @this.UrlPrefixes.Add(urlPrefix);
            return @this;
        }

        public static WebServerOptions WithMode(this WebServerOptions @this, HttpListenerMode value)
        {
            @this.Mode = value;
            return @this;
        }
    }

    public class WebServer
    {
        readonly HttpListener listener = new HttpListener();
        internal readonly List<FileModule> modules = new List<FileModule>();

        public WebServer(Func<WebServerOptions, WebServerOptions> configure)
        {
            Options = configure(new WebServerOptions());
            foreach (var prefix in Options.UrlPrefixes)
            {
                listener.Prefixes.Add(prefix);
            }
        }

        public WebServerOptions Options { get; }

        /// <summary>
        /// Runs the server in the background, as EmbedIO does.
        /// </summary>
        public void Start(CancellationToken cancellationToken = default)
        {
            _ = RunAsync(cancellationToken);
        }

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                Logger.Info($"Could not start listening on {string.Join(", ", Options.UrlPrefixes)}: {ex.Message}", nameof(WebServer));
                return;
            }

            Logger.Info($"Web server started, listening on {string.Join(", ", Options.UrlPrefixes)}", nameof(WebServer));
            using (cancellationToken.Register(listener.Stop))
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        break;
                    }
                    catch (HttpListenerException)
                    {
                        continue;
                    }

                    _ = Task.Run(() => Handle(context));
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath;
            try
            {
                var module = modules.FirstOrDefault(m => path.StartsWith(m.BaseRoute, StringComparison.Ordinal));
                if (module == null || !module.Serve(Uri.UnescapeDataString(path.Substring(module.BaseRoute.Length)), context))
                {
                    // Here a 404 goes out with an empty body, whereas EmbedIO's default error
                    // handler writes an HTML page.
                    response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Logger.Info($"{request.HttpMethod} {path}: {ex.Message}", nameof(WebServer));
            }
            finally
            {
                Logger.Info($"{request.HttpMethod} {path}: {response.StatusCode}", nameof(WebServer));
                response.Close();
            }
        }
    }

    public static class WebModuleContainerExtensions
    {
        public static TContainer WithStaticFolder<TContainer>(this TContainer @this, string baseRoute, string fileSystemPath, bool isImmutable, Action<FileModule> configure = null)
            where TContainer : WebServer
        {
            var module = new FileModule(baseRoute, fileSystemPath, isImmutable);
            configure?.Invoke(module);
            @this.modules.Add(module);
            return @this;
        }
    }
}

namespace EmbedIO.Files
{
    public class FileModule
    {
        /// <summary>
        /// This table covers far fewer extensions than EmbedIO's MimeType list; any other extension
        /// goes out as application/octet-stream.
        /// </summary>
        static readonly Dictionary<string, string> contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".txt", "text/plain" }, { ".xml", "application/xml" }, { ".png", "image/png" },
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" }, { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" }, { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".wasm", "application/wasm" },
            { ".mp3", "audio/mpeg" }, { ".ogg", "audio/ogg" }, { ".mp4", "video/mp4" },
        };

        readonly string root;
        readonly bool isImmutable;
        // full path -> (last write, content)
        readonly ConcurrentDictionary<string, (DateTime, byte[])> cache = new ConcurrentDictionary<string, (DateTime, byte[])>();

        public FileModule(string baseRoute, string fileSystemPath, bool isImmutable)
        {
            BaseRoute = baseRoute;
            root = Path.GetFullPath(fileSystemPath);
            this.isImmutable = isImmutable;
        }

        public string BaseRoute { get; }
        public bool ContentCaching { get; set; }

        /// <summary>
        /// Writes the file at relativePath below the folder; false when there is none.
        /// </summary>
        internal bool Serve(string relativePath, HttpListenerContext context)
        {
            string path = Path.GetFullPath(Path.Combine(root, relativePath.TrimStart('/')));
            // nothing outside the folder
            if (path != root && !path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return false;
            if (Directory.Exists(path))
                path = Path.Combine(path, "index.html");
            if (!File.Exists(path))
                return false;

            var response = context.Response;
            string method = context.Request.HttpMethod;
            if (method != "GET" && method != "HEAD")
            {
                response.StatusCode = 405;
                return true;
            }

            byte[] content;
            DateTime written = File.GetLastWriteTimeUtc(path);
            if (ContentCaching && cache.TryGetValue(path, out var cached) && (isImmutable || cached.Item1 == written))
            {
                content = cached.Item2;
            }
            else
            {
                content = File.ReadAllBytes(path);
                if (ContentCaching)
                    cache[path] = (written, content);
            }

            // Every hit here answers 200 with the whole file, with no ETag, Last-Modified or range
            // handling. EmbedIO's FileModule also answers conditional requests with 304 and range
            // requests with 206.
            response.StatusCode = 200;
            response.ContentType = contentTypes.TryGetValue(Path.GetExtension(path), out var type) ? type : "application/octet-stream";
            response.ContentLength64 = content.Length;
            if (method == "GET")
                response.OutputStream.Write(content, 0, content.Length);
            return true;
        }
    }

    public static class FileModuleExtensions
    {
        public static TModule WithContentCaching<TModule>(this TModule @this, bool value)
            where TModule : FileModule
        {
            @this.ContentCaching = value;
            return @this;
        }
    }
}
