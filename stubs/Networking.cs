// Stand-in for the Unity engine, written for this project: networking part.
// UnityWebRequest makes a real HTTP request with HttpClient in the background; the operation the
// game yields on is done when the request ends (with no network: ConnectionError and an error text).
// The setting WEBSERVER_STANDIN=HOST=FOLDER points a host at the stand-in of the game's web server
// (stubs/webserver): a request to that host is answered from the file at its path under FOLDER.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        volatile byte[] bytes;
        public byte[] data { get { return bytes; } }
        public string text { get { var b = bytes; return b == null ? null : Encoding.UTF8.GetString(b); } }
        internal void Receive(byte[] received) { bytes = received; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    // A CustomYieldInstruction: the request ends on another thread, and AsyncOperation's isDone is not
    // virtual, so it could only be completed from there (raising completed off the game's thread).
    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        public UnityWebRequest webRequest { get; internal set; }
        public bool isDone { get { return webRequest.isDone; } }
        public float progress { get { return webRequest.downloadProgress; } }
        public override bool keepWaiting { get { return !webRequest.isDone; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        static readonly HttpClient client = new HttpClient();

        public string url;
        public string method = "GET";
        public DownloadHandler downloadHandler;
        // Written by the request's task before done is set; read by the game after it.
        volatile bool done, aborted;
        Result state = Result.InProgress;
        string errorText;
        readonly object gate = new object();
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer()); }

        public bool isDone { get { return done; } }
        public Result result { get { return done ? state : Result.InProgress; } }
        public string error { get { return done ? errorText : null; } }
        public float downloadProgress { get { return done ? 1f : (operation == null ? -1f : 0f); } }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cancel = new CancellationTokenSource();
            var token = cancel.Token;
            Task.Run(() => Run(token));
            return operation;
        }

        async Task Run(CancellationToken token)
        {
            Result r;
            string err = null;
            long status = 0;
            string[] standIn = (Environment.GetEnvironmentVariable("WEBSERVER_STANDIN") ?? "").Split('=', 2);
            try
            {
                var uri = new Uri(url);
                if (standIn.Length == 2 && uri.Host == standIn[0])
                {
                    string file = Path.Combine(standIn[1], uri.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                    {
                        if (downloadHandler != null) downloadHandler.Receive(File.ReadAllBytes(file));
                        r = Result.Success;
                    }
                    else
                    {
                        r = Result.ProtocolError;
                        err = "HTTP/1.1 404 Not Found";
                    }
                }
                else using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                using (var response = await client.SendAsync(request, token).ConfigureAwait(false))
                {
                    status = (long)response.StatusCode;
                    byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    if (downloadHandler != null) downloadHandler.Receive(body);
                    if (response.IsSuccessStatusCode) r = Result.Success;
                    else
                    {
                        r = Result.ProtocolError;
                        err = "HTTP/" + response.Version + " " + status + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException) when (aborted)
            {
                r = Result.ConnectionError;
                err = "Request aborted";
            }
            catch (Exception e)
            {
                r = Result.ConnectionError;
                err = e.InnerException != null && !e.Message.Contains(e.InnerException.Message) ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
            }
            Finish(r, err);
        }

        void Finish(Result r, string err)
        {
            lock (gate)
            {
                if (done) return;
                state = r;
                errorText = err;
                done = true;
            }
        }

        public void Abort()
        {
            aborted = true;
            if (cancel != null) cancel.Cancel();
            Finish(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            if (!done) Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
        }
    }
}
