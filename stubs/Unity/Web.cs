// Stand-in for Unity's web classes (WWW, WWWForm, UnityEngine.Networking.UnityWebRequest): real HTTP
// through HttpClient, file reads for file:// addresses; a coroutine resumes when the answer is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly Task<(byte[] body, string error)> fetch;
        readonly CancellationTokenSource abort = new CancellationTokenSource();

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file://"))
            {
                string path = url.Substring("file://".Length);
                fetch = Task.FromResult(File.Exists(path) ? (File.ReadAllBytes(path), (string)null) : (new byte[0], "Cannot read file " + path));
            }
            else fetch = Fetch(url, abort.Token);
        }

        static async Task<(byte[], string)> Fetch(string url, CancellationToken token)
        {
            try
            {
                using (HttpResponseMessage r = await client.GetAsync(url, token))
                {
                    byte[] body = await r.Content.ReadAsByteArrayAsync();
                    return (body, r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase);
                }
            }
            catch (Exception e) { return (new byte[0], e.Message); }
        }

        public string url { get; }
        public bool isDone => fetch.IsCompleted;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => fetch.Result.body;
        public string error => fetch.Result.error;
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
        /// <summary>Aborts a download still running.</summary>
        public void Dispose() => abort.Cancel();
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        readonly HttpRequestMessage request;
        readonly WWWForm form;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        UnityWebRequest(HttpMethod method, string url, WWWForm form)
        {
            request = new HttpRequestMessage(method, url);
            this.form = form;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri, null);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(HttpMethod.Post, uri, formData);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
            // A Content-Type set through SetRequestHeader is dropped here, so a form always goes
            // out with the content type that FormUrlEncodedContent gives it
            // (application/x-www-form-urlencoded), while Unity applies that header to the request
            // it sends.
            foreach (var h in headers)
                if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage r = await WWW.client.SendAsync(request))
                    {
                        downloadHandler.data = await r.Content.ReadAsByteArrayAsync();
                        isHttpError = !r.IsSuccessStatusCode;
                        if (isHttpError) error = "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
                op.isDone = true;
            });
            return op;
        }

        public void Dispose() => request.Dispose();
    }
}
