// Stand-in of the Unity engine's UnityWebRequest, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get
            {
                if (data == null) return "";
                bool bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(data, 3, data.Length - 3) : Encoding.UTF8.GetString(data);
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    // Runs on a shared HttpClient on the thread pool; the results are set before isDone.
    public class UnityWebRequest : IDisposable
    {
        // Cookies are sent exactly as the caller's "Cookie" header gives them.
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false });

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        byte[] body;
        string contentType;

        public string url { get; set; }
        public string method { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { body = formData.data, contentType = formData.contentType };
            foreach (KeyValuePair<string, string> header in formData.headers) request.SetRequestHeader(header.Key, header.Value);
            return request;
        }

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        // Lets go of the request's body and received data.
        public void Dispose()
        {
            body = null;
            downloadHandler.data = null;
        }

        // Null until a response arrived.
        public Dictionary<string, string> GetResponseHeaders() =>
            responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);

        /// <summary>
        /// Unlike Unity, which throws InvalidOperationException when a request is sent a second
        /// time, this stub has no such check and starts another send.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                await Run();
                Thread.MemoryBarrier();
                isDone = true;
                operation.isDone = true;
            });
            return operation;
        }

        async Task Run()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (KeyValuePair<string, string> header in requestHeaders)
                {
                    if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using HttpResponseMessage response = await client.SendAsync(message);
                byte[] data = await response.Content.ReadAsByteArrayAsync();
                var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                    received[header.Key] = string.Join(", ", header.Value);
                downloadHandler.data = data;
                responseHeaders = received;
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                // A TaskCanceledException, which HttpClient raises when its default 100-second
                // timeout runs out, is reported as "Request timeout". Unity's request has no
                // timeout until its timeout property is set.
                error = e is TaskCanceledException ? "Request timeout" : e.InnerException?.Message ?? e.Message;
            }
        }
    }
}
