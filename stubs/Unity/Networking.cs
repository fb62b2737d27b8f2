// Plain stand-in of the Unity engine's UnityWebRequest with its upload and download handlers, on real HTTP through one shared HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        sealed class Outcome
        {
            public long code;
            public byte[] body;
            public Result result;
            public string error;
        }

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource cancel;
        Task<Outcome> task;
        Outcome outcome;
        Result state = Result.InProgress;
        string failure;
        long code;

        public UnityWebRequest(string url) : this(url, "GET") { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        /// <summary>Seconds; 0 waits forever.</summary>
        public int timeout { get; set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with an empty name.");
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered.");
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage message = BuildMessage();
            task = Task.Run(() => Send(message, cancel.Token));
            return new UnityWebRequestAsyncOperation(this);
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            string contentType = null;
            foreach (var h in headers)
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
            if (contentType == null && uploadHandler != null) contentType = uploadHandler.contentType ?? "application/octet-stream";
            bool bodied = method == "POST" || method == "PUT" || method == "PATCH";
            if (uploadHandler != null || bodied || contentType != null)
            {
                // A request without an upload handler still sends an empty body.
                message.Content = new ByteArrayContent(uploadHandler?.data ?? Array.Empty<byte>());
                if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            foreach (var h in headers)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        static async Task<Outcome> Send(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (message)
                using (HttpResponseMessage response = await client.SendAsync(message, token))
                {
                    var o = new Outcome { code = (long)response.StatusCode, body = await response.Content.ReadAsByteArrayAsync(token) };
                    if (o.code >= 400)
                    {
                        string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
                        o.result = Result.ProtocolError;
                        o.error = $"HTTP/1.1 {o.code} {reason}";
                    }
                    else
                    {
                        o.result = Result.Success;
                    }
                    return o;
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return new Outcome { result = Result.ConnectionError, error = "Request timeout" };
            }
            catch (Exception e)
            {
                return new Outcome { result = Result.ConnectionError, error = e.Message };
            }
        }

        // The outcome is taken in when the main thread looks, as Unity completes requests on the main thread.
        void Poll()
        {
            if (outcome != null || task == null || !task.IsCompleted) return;
            outcome = task.Result;
            state = outcome.result;
            failure = outcome.error;
            code = outcome.code;
            if (downloadHandler != null)
            {
                downloadHandler.bytes = outcome.body;
                downloadHandler.isDone = true;
            }
        }

        public bool isDone { get { Poll(); return outcome != null; } }
        public Result result { get { Poll(); return state; } }
        public string error { get { Poll(); return failure; } }
        public long responseCode { get { Poll(); return code; } }

        public void Dispose()
        {
            if (task != null && !task.IsCompleted) cancel?.Cancel();
        }
    }
}
