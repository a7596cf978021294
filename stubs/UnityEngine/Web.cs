// Stands in for the engine's WWW: a blocking HttpClient request (GET, or POST as form data) or a file:// read, done inside the constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    public class WWW
    {
        internal static HttpClient client;
        public readonly string url;
        public byte[] bytes = new byte[0];
        public string error;
        /// <summary>
        /// isDone and progress are fixed here because the constructor blocks until the request or
        /// file read ends; in Unity the download runs in the background, and isDone stays false and
        /// progress below 1 until it finishes.
        /// </summary>
        public bool isDone => true;
        public float progress => 1;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://"))
                {
                    var p = url.Substring(7);
                    while (p.StartsWith("//")) p = p.Substring(1);
                    bytes = File.ReadAllBytes(p);
                    return;
                }
                client ??= new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                        if (req.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var resp = client.Send(req);
                bytes = resp.Content.ReadAsByteArrayAsync().Result;
                if ((int)resp.StatusCode >= 400) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
        }

        public string text => Encoding.UTF8.GetString(bytes);

        string FileName => url.Split('?')[0].Substring(url.Split('?')[0].LastIndexOf('/') + 1);

        // Size from a PNG header; anything else gives the engine's 8x8 stand-in.
        public Texture2D texture
        {
            get
            {
                bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                return new Texture2D(png ? Be(16) : 8, png ? Be(20) : 8) { name = FileName };
            }
        }
        int Be(int i) => bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3];

        // Length taken at a fixed 128 kbit/s.
        public AudioClip GetAudioClip() => new AudioClip { name = FileName, length = bytes.Length / 16000f };

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.Networking
{
    // Only the namespace is used by the scripts.
    public static class NamespaceMarker { }
}

namespace UnityEngine.SceneManagement
{
    // Only the namespace is used by the scripts.
    public static class NamespaceMarker { }
}
