// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest, which makes a real HTTP request through HttpClient to the server the GAME_WEB_SERVER setting names, and its download handlers.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Finishes (isDone) when its request has a response or has failed.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        byte[] m_Data = new byte[0];

        /// <summary>The response body (empty until the request is done).</summary>
        public byte[] data => m_Data;

        public string text => Encoding.UTF8.GetString(m_Data);

        internal virtual void Receive(byte[] body) => m_Data = body ?? new byte[0];
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        /// <summary>The body as a texture (made on first use from PNG or JPEG bytes; null if it is not an image).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && data.Length > 0)
                {
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(data)) m_Texture = tex;
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    /// <summary>
    /// An HTTP request sent by SendWebRequest on a worker thread. When it is done, error is null on success,
    /// "HTTP/1.1 &lt;code&gt; &lt;reason&gt;" for an error status, or the failure's message.
    /// Whatever host the address names, the request goes to the server that $GAME_WEB_SERVER names
    /// (e.g. http://127.0.0.1:5000), with that host as the first part of the path
    /// (http://127.0.0.1:5000/host/path?query); with no server set nothing is sent and the request fails.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>Environment variable naming the server that answers for every web host.</summary>
        public const string ServerVariable = "GAME_WEB_SERVER";

        static readonly HttpClient s_Client = new HttpClient();

        HttpContent m_Body;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public bool isDone => m_Operation != null && m_Operation.isDone;
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST") { m_Body = formData?.ToContent() };

        /// <summary>Form-URL encoding: spaces become '+', other reserved characters %XX.</summary>
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again.");
            m_Operation = new UnityWebRequestAsyncOperation();
            Task.Run(Send);
            return m_Operation;
        }

        async Task Send()
        {
            try
            {
                string server = Environment.GetEnvironmentVariable(ServerVariable);
                if (string.IsNullOrEmpty(server)) throw new InvalidOperationException("Cannot connect to destination host (no " + ServerVariable + " set)");
                var address = new Uri(url);
                string local = server.TrimEnd('/') + "/" + address.Host + address.PathAndQuery;
                using var message = new HttpRequestMessage(new HttpMethod(method), local) { Content = m_Body };
                using HttpResponseMessage response = await s_Client.SendAsync(message).ConfigureAwait(false);
                downloadHandler?.Receive(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode)
                    error = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.InnerException?.Message ?? e.Message;
            }
            m_Operation.SetDone();
        }

        public void Dispose() => m_Body?.Dispose();
    }
}
