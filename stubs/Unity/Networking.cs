// Plain stand-in of the Unity engine's UnityWebRequest and its handlers, on real HTTP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class UploadHandlerRaw
    {
        internal readonly byte[] data;
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class DownloadHandlerBuffer
    {
        internal byte[] bytes;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>What a coroutine yields to wait for the request.</summary>
    public sealed class UnityWebRequestAsyncOperation
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        internal bool isDone => request.Done() != null;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        internal sealed class Outcome
        {
            public long code;
            public byte[] body;
            public Result result;
            public string error;
        }

        readonly string url, method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource cancel;
        Task<Outcome> task;
        Outcome outcome;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandlerRaw uploadHandler { get; set; }
        public DownloadHandlerBuffer downloadHandler { get; set; }

        /// <summary>Seconds; 0 waits forever.</summary>
        public int timeout { get; set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage message = BuildMessage();
            task = Task.Run(() => Send(message, cancel.Token));
            return new UnityWebRequestAsyncOperation(this);
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            string contentType = headers.Find(h => string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)).Value;
            if (contentType == null && uploadHandler != null) contentType = "application/octet-stream";
            if (uploadHandler != null || method == "POST" || method == "PUT" || contentType != null)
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

        // Taken in when the main thread looks, as Unity completes requests there.
        internal Outcome Done()
        {
            if (outcome != null || task == null || !task.IsCompleted) return outcome;
            outcome = task.Result;
            if (downloadHandler != null) downloadHandler.bytes = outcome.body;
            return outcome;
        }

        public Result result => Done()?.result ?? Result.InProgress;
        public string error => Done()?.error;
        public long responseCode => Done()?.code ?? 0;

        public void Dispose() => cancel?.Cancel();
    }
}
