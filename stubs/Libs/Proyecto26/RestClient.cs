// Stands in for Proyecto26's RestClient for Unity (RestClient.Get/Request, RequestHelper, ResponseHelper,
// RequestException), over HttpClient. The promise is settled on the frame loop (UnityEngine.Host.Enqueue), as
// Unity's coroutines settle it there; a status other than 2xx rejects it with a RequestException.
using RSG;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace Proyecto26
{
    public class RequestHelper
    {
        internal CancellationTokenSource aborter;

        public string Uri { get; set; }
        public string Method { get; set; }
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Seconds; none when null.
        /// </summary>
        public int? Timeout { get; set; }
        public bool IsAborted { get; private set; }

        public void Abort()
        {
            if (IsAborted)
                return;
            IsAborted = true;
            aborter?.Cancel();
        }
    }

    public class ResponseHelper
    {
        internal ResponseHelper(long statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public long StatusCode { get; }
        public byte[] Data { get; }
        public string Text => Encoding.UTF8.GetString(Data);
    }

    /// <summary>
    /// Here the exception carries only a message and StatusCode. Proyecto26's RequestException also
    /// has IsHttpError, IsNetworkError, the server message and the response, so the body of a
    /// failed answer never reaches a Catch.
    /// </summary>
    public class RequestException : Exception
    {
        public RequestException(string message, long statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// 0 when no answer came.
        /// </summary>
        public long StatusCode { get; }
    }

    public static class RestClient
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public static IPromise<ResponseHelper> Get(string url)
        {
            return Get(new RequestHelper { Uri = url });
        }

        public static IPromise<ResponseHelper> Get(RequestHelper options)
        {
            options.Method = "GET";
            return Request(options);
        }

        public static IPromise<ResponseHelper> Request(RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            Send(options, promise);
            return promise;
        }

        static async void Send(RequestHelper options, Promise<ResponseHelper> promise)
        {
            string uri = options.Uri;
            if (options.Params != null && options.Params.Count > 0)
            {
                uri += (uri.Contains('?') ? "&" : "?") + string.Join("&", options.Params.Select(p => System.Uri.EscapeDataString(p.Key) + "=" + System.Uri.EscapeDataString(p.Value ?? "")));
            }

            // left undisposed: Abort may still reach it from the frame loop
            var aborter = new CancellationTokenSource();
            options.aborter = aborter;
            if (options.IsAborted)
                aborter.Cancel();
            if (options.Timeout.HasValue)
                aborter.CancelAfter(TimeSpan.FromSeconds(options.Timeout.Value));

            ResponseHelper response = null;
            Exception error;
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(options.Method ?? "GET"), uri);
                using var answer = await client.SendAsync(request, aborter.Token);
                var data = await answer.Content.ReadAsByteArrayAsync(aborter.Token);
                response = new ResponseHelper((long)answer.StatusCode, data);
                error = answer.IsSuccessStatusCode ? null : new RequestException($"HTTP/1.1 {(int)answer.StatusCode} {answer.ReasonPhrase}", response.StatusCode);
            }
            catch (OperationCanceledException)
            {
                error = new RequestException(options.IsAborted ? "Request aborted" : "Request timeout", 0);
            }
            catch (Exception ex)
            {
                error = new RequestException(ex.Message, 0);
            }
            finally
            {
                options.aborter = null;
            }

            UnityEngine.Host.Enqueue(() =>
            {
                if (error == null)
                    promise.Resolve(response);
                else
                    promise.Reject(error);
            });
        }
    }
}
