// Stand-in for Unity's engine (UnityEngine): WWW, HTTP requests run on a background thread with System.Net.Http.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW
    {
        // No automatic decompression: a gzip body reaches the scripts as sent, with its CONTENT-ENCODING header.
        static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.None,
            UseCookies = false
        });

        volatile bool done;
        string errorText;
        byte[] body;
        Dictionary<string, string> headers;
        readonly string url;

        // GET.
        public WWW(string url)
            : this(url, null, null)
        {
        }

        // POST of postData with the given request headers (GET when postData is null, as in Unity).
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            this.url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
                request.Content = new ByteArrayContent(postData);
            if (headers != null)
            {
                foreach (DictionaryEntry h in headers)
                {
                    string name = h.Key.ToString();
                    string value = h.Value == null ? string.Empty : h.Value.ToString();
                    if (name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(name, value);
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(name, value);
                    }
                }
            }
            // Unity's default body type for a POST.
            if (request.Content != null && request.Content.Headers.ContentType == null)
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            Task.Run(() => Run(request, false));
        }

        WWW(string url, bool bundleRequest)
        {
            this.url = url;
            Task.Run(() => Run(new HttpRequestMessage(HttpMethod.Get, url), bundleRequest));
        }

        async Task Run(HttpRequestMessage request, bool bundleRequest)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var h = new Dictionary<string, string>();
                    h["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var pair in response.Headers.Concat(response.Content.Headers))
                        h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
                    headers = h;
                    if (!response.IsSuccessStatusCode)
                        errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                    else if (bundleRequest)
                        // The stand-in cannot read Unity's asset bundle format.
                        errorText = "Failed to decompress data for the AssetBundle '" + url + "'.";
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null)
                    inner = inner.InnerException;
                errorText = inner.Message;
                if (body == null)
                    body = new byte[0];
            }
            finally
            {
                request.Dispose();
                done = true;
            }
        }

        /// <summary>
        /// The version argument is ignored and nothing is cached, so every call sends a fresh GET.
        /// Unity instead keeps a downloaded bundle in its cache under that version and loads it
        /// from there on later calls.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, true);
        }

        public bool isDone
        {
            get { return done; }
        }

        // null on success; "404 Not Found" style on an HTTP error; the failure message when the request failed.
        public string error
        {
            get { return done ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return done ? body : new byte[0]; }
        }

        public string text
        {
            get
            {
                if (!done || body == null)
                    return string.Empty;
                int skip = body.Length >= 3 && body[0] == 0xEF && body[1] == 0xBB && body[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(body, skip, body.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return done && headers != null ? headers : new Dictionary<string, string>(); }
        }

        // The stand-in reads no asset bundles: LoadFromCacheOrDownload always ends with an error.
        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }
}
