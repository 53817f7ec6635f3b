// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) and WWWForm, written for
// this project over HttpClient for http(s) and the file system for file:// and plain paths. A
// request runs in the background; the coroutine that yields it resumes when it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Requests are plain objects until SendWebRequest starts Run on a worker task. Run picks
    /// HttpClient or the file system by the url's scheme, hands the bytes to the download handler,
    /// whose Receive may decode them and set an error, and sets result after that. isDone and the
    /// async operation only watch the task.
    /// </summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public byte[] data { get { return new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result; } }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone { get { return request.isDone; } }
        /// <summary>
        /// A fixed half while running, unlike Unity, which reports how far the transfer has got.
        /// </summary>
        public override float progress { get { return request.isDone ? 1 : 0.5f; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        /// <summary>
        /// One shared 30-second timeout for every request, unlike Unity, whose timeout is set per
        /// request and is unlimited by default.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static int inFlight;
        /// <summary>Requests sent and not yet done, however their callers wait for them.</summary>
        internal static bool AnyInFlight { get { return System.Threading.Volatile.Read(ref inFlight) > 0; } }

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task task;
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get { return task != null && task.IsCompleted; } }

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" });
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
            System.Threading.Interlocked.Increment(ref inFlight);
            task = Task.Run(async () => { try { await Run(); } finally { System.Threading.Interlocked.Decrement(ref inFlight); } });
            return new UnityWebRequestAsyncOperation { request = this };
        }

        async Task Run()
        {
            try
            {
                byte[] body;
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    var message = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    foreach (var h in headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    var response = await client.SendAsync(message);
                    responseCode = (long)response.StatusCode;
                    body = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        downloadHandler.Receive(body);
                        result = Result.ProtocolError;
                        return;
                    }
                }
                else
                {
                    string path = url.StartsWith("file:") ? Uri.UnescapeDataString(new Uri(url).LocalPath) : url;
                    if (!File.Exists(path)) { error = "Cannot connect to destination host"; result = Result.ConnectionError; return; }
                    body = File.ReadAllBytes(path);
                    responseCode = 200;
                }
                downloadHandler.Receive(body);
                if (downloadHandler.error != null) { error = downloadHandler.error; result = Result.DataProcessingError; return; }
                result = Result.Success;
            }
            catch (Exception e)
            {
                error = e is HttpRequestException || e is TaskCanceledException ? "Cannot connect to destination host" : e.Message;
                result = Result.ConnectionError;
            }
        }
        public void Dispose() { }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] bytes;
        internal string error;
        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        internal virtual void Receive(byte[] body) { bytes = body; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public DownloadHandlerTexture() { }
        public Texture2D texture { get { return tex; } }
        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            tex = new Texture2D(2, 2);
            if (!tex.LoadImage(body)) { tex = null; error = "Failed to decode texture"; }
        }
        public static Texture2D GetContent(UnityWebRequest www) { return ((DownloadHandlerTexture)www.downloadHandler).texture; }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string uri;
        AudioClip clip;
        /// <summary>
        /// audioType is ignored and only wav decodes, unlike Unity, which decodes the format that
        /// audioType names.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { uri = url; }
        public AudioClip audioClip { get { return clip; } }
        /// <summary>Wav files decode; any other sound comes back as a clip whose load failed.</summary>
        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            clip = AudioClip.FromWav(body, Path.GetFileNameWithoutExtension(uri));
            if (clip == null) { clip = AudioClip.Create("", 0, 1, 44100, false); clip.loadState = AudioDataLoadState.Failed; }
        }
        public static AudioClip GetContent(UnityWebRequest www) { return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null); }
    }
}
