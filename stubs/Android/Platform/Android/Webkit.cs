// Stands in for Android.Webkit (Mono.Android): a WebView that loads its pages over HTTP, takes the HTML
// <title> as Title and reports to its WebViewClient (OnPageStarted, ShouldOverrideUrlLoading, OnPageFinished).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Graphics;

namespace Android.Webkit
{
    public class WebViewClient
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        /// <summary>
        /// Only ClickLink consults this. Redirects, which HttpClient follows itself, never reach
        /// it, unlike on Android.
        /// </summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        static readonly HttpClient Http = new HttpClient();
        WebViewClient _client = new WebViewClient();
        int _load;

        public WebView(Context context) : base(context)
        {
        }

        public string Url { get; private set; }
        public string Title { get; private set; }

        /// <summary>The text of the page shown, for the device's screen.</summary>
        public string Html { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client ?? new WebViewClient();
        }

        public void LoadUrl(string url)
        {
            var load = ++_load;
            // Loading starts after the caller returns, as on a device.
            Post(() => Fetch(load, url));
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            var load = ++_load;
            Post(() =>
            {
                var url = baseUrl ?? "about:blank";
                _client.OnPageStarted(this, url, null);
                Show(url, data);
                _client.OnPageFinished(this, url);
            });
        }

        /// <summary>A tap on a link in the page: the client may take the navigation over.</summary>
        public void ClickLink(string href)
        {
            var url = Url != null && Uri.TryCreate(new Uri(Url), href, out var abs) ? abs.ToString() : href;
            if (!_client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        /// <summary>The links of the page shown: text and address.</summary>
        public IEnumerable<KeyValuePair<string, string>> Links()
        {
            if (Html == null)
                yield break;
            foreach (Match m in Regex.Matches(Html, "<a\\s[^>]*href\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                yield return new KeyValuePair<string, string>(Text(m.Groups[2].Value), WebUtility.HtmlDecode(m.Groups[1].Value));
        }

        async void Fetch(int load, string url)
        {
            _client.OnPageStarted(this, url, null);
            string html = null;
            try
            {
                using (var response = await Http.GetAsync(url))
                {
                    var type = response.Content.Headers.ContentType?.MediaType ?? "";
                    // Content that is neither HTML nor text changes Url but keeps the Html and
                    // Title of the previous page.
                    html = type.Contains("html") || type.StartsWith("text") ? await response.Content.ReadAsStringAsync() : null;
                }
            }
            catch (Exception ex)
            {
                // A failed fetch shows this page and still reports OnPageFinished. This
                // WebViewClient has no OnReceivedError, as Android's does.
                html = "<html><head><title>Webpage not available</title></head><body>" + WebUtility.HtmlEncode(ex.Message) + "</body></html>";
            }
            if (load != _load)
                return;
            Show(url, html);
            _client.OnPageFinished(this, url);
        }

        void Show(string url, string html)
        {
            Url = url;
            if (html == null)
                return;
            Html = html;
            var title = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (title.Success)
                Title = Text(title.Groups[1].Value);
        }

        static string Text(string html)
        {
            return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]+>", ""), "\\s+", " ")).Trim();
        }

        static void Post(Action action)
        {
            // With no SynchronizationContext, the load runs at once on the caller's thread, unlike
            // on a device, where it always starts later.
            var loop = SynchronizationContext.Current;
            if (loop == null)
                action();
            else
                loop.Post(_ => action(), null);
        }
    }
}
