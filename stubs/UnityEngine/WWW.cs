// Stand-in for UnityEngine.WWW and WWWForm (Unity engine): real HTTP GET or form POST through HttpClient, done off the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        internal IEnumerable<KeyValuePair<string, string>> Fields { get { return fields; } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();
        volatile bool done;
        byte[] data;
        string failure;
        string cacheKey;
        AssetBundle bundle;

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form) : this(url, form, null) { }

        WWW(string url, WWWForm form, string cacheKey)
        {
            this.url = url;
            this.cacheKey = cacheKey;
            Task.Run(() => Fetch(form));
        }

        /// <summary>Keeps what it fetched per url and version for this process; a version kept is not fetched again.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string key = url + "#" + version;
            lock (cache)
                if (cache.TryGetValue(key, out byte[] kept)) return new WWW { url = url, data = kept, done = true };
            return new WWW(url, null, key);
        }

        WWW() { }

        internal static bool IsCached(string url, int version)
        {
            lock (cache) return cache.ContainsKey(url + "#" + version);
        }

        async Task Fetch(WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null
                    ? await client.GetAsync(url)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.Fields));
                data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                failure = e.InnerException?.Message ?? e.Message;
            }
            if (cacheKey != null && failure == null)
                lock (cache) cache[cacheKey] = data;
            done = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public int bytesDownloaded { get { return bytes.Length; } }

        /// <summary>A bundle of the downloaded bytes, when the URL names a bundle.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                string file = url.Substring(url.LastIndexOf('/') + 1);
                if (bundle == null && error == null && done && (file.IndexOf("bundle", StringComparison.OrdinalIgnoreCase) >= 0 || file.EndsWith(".unity3d")))
                    bundle = new AssetBundle(data) { name = file };
                return bundle;
            }
        }

        /// <summary>Gives the texture the size a downloaded PNG states; other data leaves it as it is.</summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            byte[] b = bytes;
            if (b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                texture.Resize(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose stops a download still running and frees the object's
        /// resources.
        /// </summary>
        public void Dispose() { }
    }
}
