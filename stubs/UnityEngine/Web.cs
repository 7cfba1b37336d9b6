// Stand-in for UnityEngine (Unity engine API): WWW, WWWForm, UnityEngine.Networking.UnityWebRequest. Requests are
// handed to .NET's HttpClient and completed when sent (file:// URLs are read from disk); without a network they
// end with an error message, done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    internal static class WebClient
    {
        /// <summary>
        /// Every request in this stub times out after 20 seconds, whereas UnityWebRequest's default
        /// timeout of 0 means no timeout at all.
        /// </summary>
        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>Performs the request; returns the body (empty on error) and sets error (null on success).</summary>
        internal static byte[] Fetch(string url, string method, HttpContent content, out string error, out long code)
        {
            error = null; code = 0;
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    // "file:///" + an absolute path, as the game asks for a file: Unity reads the path, not a network (UNC) share.
                    string path = uri.IsUnc && url.StartsWith("file:////", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(8)) : uri.LocalPath;
                    if (!File.Exists(path)) { error = "Cannot connect to destination host"; return new byte[0]; }
                    return File.ReadAllBytes(path);
                }
                using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), uri) { Content = content })
                using (HttpResponseMessage resp = s_Client.Send(req))
                {
                    code = (long)resp.StatusCode;
                    byte[] body;
                    using (MemoryStream ms = new MemoryStream()) { resp.Content.ReadAsStream().CopyTo(ms); body = ms.ToArray(); }
                    if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                    return body;
                }
            }
            catch (Exception ex)
            {
                Exception inner = ex;
                while (inner.InnerException != null) inner = inner.InnerException;
                error = inner.Message;
                return new byte[0];
            }
        }
    }

    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string field, byte[] data, string file, string mime)> m_Files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        /// <summary>Multipart when files were added, else url-encoded, as Unity sends a form.</summary>
        internal HttpContent ToContent()
        {
            if (m_Files.Count == 0) return new FormUrlEncodedContent(m_Fields);
            MultipartFormDataContent mp = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in m_Fields) mp.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
            foreach (var f in m_Files)
            {
                ByteArrayContent b = new ByteArrayContent(f.data);
                b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                mp.Add(b, f.field, f.file);
            }
            return mp;
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly byte[] m_Bytes;
        /// <summary>
        /// The constructor blocks until the whole download has ended, unlike Unity, where it only
        /// starts the download and returns at once.
        /// </summary>
        public WWW(string url)
        {
            this.url = url;
            m_Bytes = WebClient.Fetch(url, "GET", null, out string err, out long code);
            error = err;
        }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            m_Bytes = WebClient.Fetch(url, "POST", form.ToContent(), out string err, out long code);
            error = err;
        }
        public string url { get; }
        /// <summary>
        /// isDone, keepWaiting and progress are fixed at finished here, while Unity's WWW reports
        /// false, true and a rising fraction until the data has arrived.
        /// </summary>
        public bool isDone => true;
        public override bool keepWaiting => false;
        public string error { get; }
        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public float progress => 1f;

        /// <summary>A clip made from the downloaded data (its loadState is Failed if the data is not WAV or Ogg).</summary>
        public AudioClip GetAudioClip()
        {
            string name = url;
            int slash = name.LastIndexOf('/');
            if (slash >= 0) name = name.Substring(slash + 1);
            return AudioClip.FromBytes(Uri.UnescapeDataString(name), error == null ? m_Bytes : null);
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data = new byte[0];
        public byte[] data => m_Data;
        public string text => Encoding.UTF8.GetString(m_Data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public sealed class UnityWebRequest : IDisposable
    {
        private readonly HttpContent m_Content;
        private bool m_Sent;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }
        private UnityWebRequest(string url, string method, HttpContent content) : this(url, method) { m_Content = content; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST", formData.ToContent()) { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isError => isNetworkError || isHttpError;
        public float uploadProgress => isDone ? 1f : m_Sent ? 0.5f : -1f;

        /// <summary>Sends and completes the request (there is nothing to wait for afterwards).</summary>
        public UnityWebRequestAsyncOperation Send()
        {
            // Send blocks and finishes the request before it returns, while Unity's only starts it
            // and hands back an operation that completes on later frames.
            if (!m_Sent)
            {
                m_Sent = true;
                byte[] body = UnityEngine.WebClient.Fetch(url, method, m_Content, out string err, out long code);
                responseCode = code;
                error = err;
                isNetworkError = err != null && code == 0;
                if (downloadHandler != null) downloadHandler.m_Data = body;
                isDone = true;
            }
            // The returned operation is marked done even on the first call, so a coroutine
            // yielding it never waits, unlike in Unity.
            return new UnityWebRequestAsyncOperation { isDone = true };
        }
        public void Dispose() { m_Content?.Dispose(); }
    }
}
