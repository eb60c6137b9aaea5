// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) and WWWForm: no network. A request is answered by
// UnityWebRequest.Handler (set by another stand-in, e.g. the backend server, for its own URLs); any other request fails as offline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.Networking
{
    // What a handler answers: status code, body and headers; null from the handler means no host answered.
    public class WebResponse
    {
        public long StatusCode = 200;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public WebResponse() { }
        public WebResponse(long statusCode, string body) { StatusCode = statusCode; Body = Encoding.UTF8.GetBytes(body ?? ""); }
        public WebResponse(long statusCode, byte[] body) { StatusCode = statusCode; Body = body ?? new byte[0]; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public static Func<UnityWebRequest, WebResponse> Handler;

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this(uri.ToString()) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.ToString(); } }
        public string method { get; set; }
        /// <summary>
        /// The timeout is only stored and no request in this stub ever times out, whereas Unity
        /// aborts a request that runs longer than this many seconds when the value is non-zero.
        /// </summary>
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public CertificateHandler certificateHandler { get; set; }

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public bool isModifiable { get { return operation == null; } }
        public float downloadProgress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public ulong downloadedBytes { get { return (ulong)(downloadHandler?.data?.Length ?? 0); } }
        public ulong uploadedBytes { get { return (ulong)(uploadHandler?.data?.Length ?? 0); } }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public string GetRequestHeader(string name) { return requestHeaders.TryGetValue(name, out string v) ? v : null; }
        public Dictionary<string, string> RequestHeaders { get { return new Dictionary<string, string>(requestHeaders); } }
        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null) return null;
            var kv = responseHeaders.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            return kv.Value;
        }
        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        // The answer comes on the next frame of the engine loop.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second send here returns the first operation again, whereas Unity throws
            // InvalidOperationException for a request that has already been sent.
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            EngineLoop.NextFrame(Complete);
            return operation;
        }
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        void Complete()
        {
            if (isDone) return;
            WebResponse response = null;
            try { response = Handler?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
            if (response == null)
            {
                result = Result.ConnectionError;
                error = "Cannot resolve destination host";
                responseCode = 0;
            }
            else
            {
                responseCode = response.StatusCode;
                responseHeaders = new Dictionary<string, string>(response.Headers);
                if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
                downloadHandler.Receive(response.Body);
                if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode; }
                else result = Result.Success;
            }
            isDone = true;
            operation.Complete();
        }

        public void Abort()
        {
            if (isDone) return;
            isDone = true;
            result = Result.ConnectionError;
            error = "Request aborted";
            operation?.Complete();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which releases the native request and,
        /// according to the two dispose flags, its handlers.
        /// </summary>
        public void Dispose() { }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.ToString()); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData ?? ""))));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.uploadHandler.contentType = contentType;
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s ?? ""); }
    }

    public class CertificateHandler : IDisposable
    {
        /// <summary>
        /// Unity's base implementation returns false and so rejects every certificate, while this
        /// stub accepts all of them.
        /// </summary>
        protected virtual bool ValidateCertificate(byte[] certificateData) { return true; }
        public void Dispose() { }
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] received;
        internal virtual void Receive(byte[] data) { received = data; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public bool isDone { get { return received != null; } }
        protected virtual byte[] GetData() { return received; }
        protected virtual string GetText() { return received == null ? null : Encoding.UTF8.GetString(received); }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler?.text; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored here, while in Unity it decides whether the texture's pixel
        /// data stays readable from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        internal override void Receive(byte[] data)
        {
            base.Receive(data);
            tex = new Texture2D(2, 2);
            tex.LoadImage(data);
        }
        public Texture2D texture { get { return tex; } }
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress { get { return 1f; } }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}

namespace UnityEngine
{
    // Form fields encoded as application/x-www-form-urlencoded.
    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? ""))); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }
        /// <summary>
        /// Unlike Unity, where binary fields switch the form to multipart/form-data with file names
        /// and MIME types, this stub drops the file name and MIME type and later encodes the bytes
        /// as UTF-8 text in the url-encoded body.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { AddBinaryData(fieldName, contents); }
        /// <summary>
        /// This is always the url-encoded type here, even after binary data was added, whereas
        /// Unity then reports a multipart type with its boundary.
        /// </summary>
        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
        public byte[] data
        {
            get
            {
                return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value)))));
            }
        }
    }
}
