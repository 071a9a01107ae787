// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest), as LauncherManager and
// InternetManager use them: a GET yielded in a coroutine, then its result, error text and downloaded
// text. The request is real HTTP through HttpClient on a worker thread. Also JsonUtility.FromJson,
// which hands on to Newtonsoft.Json (the target types here keep their data in public fields).
// Addresses go through UrlRewrite, as do the SimplePatchTool stand-in's.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// The address setting: URL_REWRITE (environment) holds "FROM_BASE TO_BASE"; an address that
    /// starts with FROM_BASE is fetched with that prefix replaced by TO_BASE. Unset (or not two
    /// parts), addresses are used as written.
    /// </summary>
    internal static class UrlRewrite
    {
        internal static string Apply(string url)
        {
            string setting = Environment.GetEnvironmentVariable("URL_REWRITE");
            string[] bases = (setting ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (bases.Length != 2 || !url.StartsWith(bases[0], StringComparison.Ordinal))
            {
                return url;
            }
            return bases[1] + url.Substring(bases[0].Length);
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private volatile bool done;

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public Result result { get; private set; }

        /// <summary>
        /// Null on success; "HTTP/1.1 404 Not Found" and the like for a status that is not 2xx; the
        /// failure's message when the server cannot be reached.
        /// </summary>
        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        internal bool isDone => done;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        /// <summary>
        /// Starts the request on a worker thread; yielding the returned operation in a coroutine
        /// waits until the request has ended.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(Fetch);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Fetch()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(UrlRewrite.Apply(url)).ConfigureAwait(false))
                {
                    downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {(int)response.StatusCode} {response.ReasonPhrase}";
                        result = Result.ProtocolError;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.GetBaseException().Message;
                result = Result.ConnectionError;
            }
            done = true;
        }

        /// <summary>
        /// Nothing is held once the fetch has ended: the response is released as it is read.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : YieldInstruction
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        internal override bool Waiting => !request.isDone;
    }
}
