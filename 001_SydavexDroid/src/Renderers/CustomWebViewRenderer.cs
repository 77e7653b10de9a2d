/*
 * Android renderer for the app's CustomWebView that installs its own WebViewClient so native page
 * loads are reported to the Forms element. The client copies the page title into PageTitleProperty
 * and turns native page callbacks into Navigating and Navigated events, with download URLs for EHR
 * PDFs and reports reported through Navigating.
 */
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace Sydavex.Droid.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Element is exposed through IWebViewController because SendNavigating, SendNavigated and
        /// SetValueFromRenderer are reached through that interface.
        /// </summary>
        private IWebViewController ElementController => Element;

        public CustomWebViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Replacing the client drops the default Forms client, so navigation events now
                // come from WebClient below.
                Control.SetWebViewClient(new WebClient(this));
            }

        }

        class WebClient : WebViewClient
        {
            /// <summary>
            /// Keeps the renderer rather than its element, so each callback reads whatever Element
            /// is attached at that moment.
            /// </summary>
            readonly CustomWebViewRenderer _renderer;

            public WebClient(CustomWebViewRenderer renderer)
            {
                if (renderer == null)
                    throw new ArgumentNullException("renderer");

                _renderer = renderer;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                try
                {

                    base.OnPageFinished(view, url);

                    if (_renderer.Element != null && !string.IsNullOrEmpty(view.Title))
                    {
                        _renderer.ElementController.SetValueFromRenderer(CustomWebView.PageTitleProperty, view.Title);
                    }
                    // An EHR PDF URL ends with a Navigating event rather than Navigated, so no
                    // success is reported for it; a URL holding 'DownloadEhrAsPDF?' raises
                    // Navigating on page start, again here, and possibly from
                    // ShouldOverrideUrlLoading too.
                    if (url.Contains("DownloadEhrAsPDF?"))
                    {
                        var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                        _renderer.ElementController.SendNavigating(args);
                    }
                    else
                    {
                        WebNavigatedEventArgs e = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success);
                        _renderer.ElementController.SendNavigated(e);
                    }

                }
                catch 
                {
                    
                }

            }
            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);

                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                // A renderer whose element is detached has no one to tell.
                if (_renderer.Element != null)
                    _renderer.ElementController.SendNavigating(args);
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {

                if (_renderer.Element != null && !string.IsNullOrEmpty(view.Title))
                {
                    _renderer.ElementController.SetValueFromRenderer(CustomWebView.PageTitleProperty, view.Title);
                }
                // Report and EHR PDF download links raise Navigating before they load; returning
                // the base result, false in WebViewClient, leaves the loading to the WebView.
                if (_renderer.Element != null && (url.Contains("DownloadEhrAsPDF?") || url.Contains("DownloadReport?")))
                {
                    var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                    _renderer.ElementController.SendNavigating(args);
                }


                return base.ShouldOverrideUrlLoading(view, url);
            }

        }
    }
}
