// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, its async operation, DownloadHandler,
// the multipart form sections and CertificateHandler), built on System.Net.Http.HttpClient. The request
// runs on a background task after SendWebRequest; the coroutine runner waits on the returned
// UnityWebRequestAsyncOperation until isDone. There is no cookie jar (UseCookies = false): the app sends
// its own Cookie header. The certificateHandler is asked only for https, through the handler's
// certificate validation callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>One part of a multipart/form-data body.</summary>
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        /// <summary>null for a plain data field.</summary>
        string fileName { get; }
        /// <summary>null when the part carries no Content-Type.</summary>
        string contentType { get; }
    }

    /// <summary>A form field: name and UTF-8 text.</summary>
    public class MultipartFormDataSection : IMultipartFormSection
    {
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => null;

        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data ?? "");
        }
    }

    /// <summary>A file part: name, bytes, file name and content type.</summary>
    public class MultipartFormFileSection : IMultipartFormSection
    {
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data ?? Array.Empty<byte>();
            this.fileName = fileName;
            this.contentType = contentType;
        }
    }

    /// <summary>Decides on the server certificate of an https request (the raw DER bytes).</summary>
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        internal bool Validate(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }
    }

    /// <summary>Holds the response body once the request is done.</summary>
    public class DownloadHandler
    {
        /// <summary>The body bytes; null until the request is done.</summary>
        public byte[] data { get; internal set; }

        /// <summary>The body as UTF-8 text; null until the request is done.</summary>
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    /// <summary>What SendWebRequest returns; a coroutine that yields it waits until the request is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override bool isDone => request.isDone;

        public override float progress => request.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        // Used for every request that needs no certificate callback (plain http, or no handler set).
        private static readonly HttpClient sharedClient = NewClient(null);

        private readonly string url;
        private readonly HttpMethod method;
        private readonly List<IMultipartFormSection> form;
        private readonly Dictionary<string, string> requestHeaders =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();

        private UnityWebRequestAsyncOperation operation;
        private volatile bool done;
        private long received;
        private long expected = -1;
        private long code;
        private Dictionary<string, string> responseHeaders;

        public CertificateHandler certificateHandler { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public bool isDone => done;
        /// <summary>The connection failed (no response, a rejected certificate, a broken body).</summary>
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        /// <summary>The HTTP status, known once the response headers have arrived; 0 before or without a response.</summary>
        public long responseCode => Interlocked.Read(ref code);
        /// <summary>null on success; the failure text otherwise.</summary>
        public string error { get; private set; }

        /// <summary>Bytes received / Content-Length while downloading (0 if the length is unknown); 1 when done.</summary>
        public float downloadProgress
        {
            get
            {
                if (done)
                {
                    return 1f;
                }
                long total = Interlocked.Read(ref expected);
                if (total <= 0)
                {
                    return 0f;
                }
                return Math.Min(1f, (float)Interlocked.Read(ref received) / total);
            }
        }

        private UnityWebRequest(string url, HttpMethod method, List<IMultipartFormSection> form)
        {
            this.url = url;
            this.method = method;
            this.form = form;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get, null);
        }

        /// <summary>A POST with a multipart/form-data body made of the sections, in order.</summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            return new UnityWebRequest(uri, HttpMethod.Post,
                new List<IMultipartFormSection>(multipartFormSections ?? new List<IMultipartFormSection>()));
        }

        /// <summary>Nothing is kept between requests (no cookie jar), so there is nothing to clear.</summary>
        public static void ClearCookieCache()
        {
        }

        /// <summary>Sets (or replaces) a request header.</summary>
        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a request header with an empty name");
            }
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its headers cannot be changed");
            }
            requestHeaders[name] = value ?? "";
        }

        /// <summary>Starts the request on a background task.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent again");
            }
            operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Run);
            return operation;
        }

        /// <summary>All response headers; names match in any case. null before the response arrives.</summary>
        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders;
        }

        /// <summary>One response header (any case), or null.</summary>
        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null || name == null)
            {
                return null;
            }
            return responseHeaders.TryGetValue(name, out string value) ? value : null;
        }

        /// <summary>Aborts a request still running.</summary>
        public void Dispose()
        {
            if (!done)
            {
                cancel.Cancel();
            }
        }

        private async Task Run()
        {
            HttpClient ownClient = null;
            try
            {
                using HttpRequestMessage message = BuildMessage();
                HttpClient client = sharedClient;
                if (certificateHandler != null && message.RequestUri.Scheme == Uri.UriSchemeHttps)
                {
                    ownClient = NewClient(certificateHandler);
                    client = ownClient;
                }
                using HttpResponseMessage response =
                    await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseHeaders = ReadHeaders(response);
                Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength ?? -1);
                Interlocked.Exchange(ref code, (long)response.StatusCode);

                using Stream body = await response.Content.ReadAsStreamAsync(cancel.Token);
                MemoryStream buffer = new MemoryStream();
                byte[] chunk = new byte[81920];
                int n;
                while ((n = await body.ReadAsync(chunk, cancel.Token)) > 0)
                {
                    buffer.Write(chunk, 0, n);
                    Interlocked.Add(ref received, n);
                }
                downloadHandler.data = buffer.ToArray();
                if (response.StatusCode >= (System.Net.HttpStatusCode)400)
                {
                    error = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = cancel.IsCancellationRequested ? "Request aborted" : e.GetBaseException().Message;
                if (downloadHandler.data == null)
                {
                    downloadHandler.data = Array.Empty<byte>();
                }
            }
            finally
            {
                ownClient?.Dispose();
                done = true;
            }
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(method, url);
            if (form != null)
            {
                string boundary = Guid.NewGuid().ToString("N");
                MultipartFormDataContent content = new MultipartFormDataContent(boundary);
                // .NET quotes the boundary parameter; send it bare, as simple form parsers expect.
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
                foreach (IMultipartFormSection section in form)
                {
                    ByteArrayContent part = new ByteArrayContent(section.sectionData ?? Array.Empty<byte>());
                    ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = Quote(section.sectionName)
                    };
                    if (section.fileName != null)
                    {
                        disposition.FileName = Quote(section.fileName);
                    }
                    part.Headers.ContentDisposition = disposition;
                    if (!string.IsNullOrEmpty(section.contentType))
                    {
                        part.Headers.TryAddWithoutValidation("Content-Type", section.contentType);
                    }
                    content.Add(part);
                }
                message.Content = content;
            }
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        // Response and content headers in one case-insensitive dictionary; a header sent more than once
        // (e.g. two Set-Cookie) is joined with ", " in the order received.
        private static Dictionary<string, string> ReadHeaders(HttpResponseMessage response)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, HeaderStringValues> h in response.Headers.NonValidated)
            {
                headers[h.Key] = string.Join(", ", h.Value);
            }
            foreach (KeyValuePair<string, HeaderStringValues> h in response.Content.Headers.NonValidated)
            {
                headers[h.Key] = string.Join(", ", h.Value);
            }
            return headers;
        }

        private static HttpClient NewClient(CertificateHandler certificates)
        {
            HttpClientHandler handler = new HttpClientHandler { UseCookies = false };
            if (certificates != null)
            {
                handler.ServerCertificateCustomValidationCallback =
                    (message, certificate, chain, errors) => certificate != null && certificates.Validate(certificate.RawData);
            }
            return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        }
    }
}
