// Stand-in for the Unity engine (UnityEngine): WWW (a yieldable GET made with UnityWebRequest) and WWWForm (form fields sent URL-encoded).
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        internal HttpContent ToContent() => new FormUrlEncodedContent(m_Fields);
    }

    /// <summary>Starts the request when made; yield it in a coroutine to wait until it is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        public bool isDone => m_Request.isDone;
        public override bool keepWaiting => !isDone;

        /// <summary>The response body; empty until done or when the request failed to connect.</summary>
        public byte[] bytes => isDone ? m_Request.downloadHandler.data : new byte[0];

        public void Dispose() => m_Request.Dispose();
    }
}
