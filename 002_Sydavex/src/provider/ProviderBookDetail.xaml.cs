/*
 * Shows one provider's details in a web view and handles the PDF downloads that the page links to.
 * The constructor fills the view model from the binding context. On each appearance, a fresh web
 * token is fetched and the browser is pointed at a URL that carries the token and the provider id.
 * On Android, the navigation handler catches PDF links and starts a download. It records the
 * target path and source link, then subscribes OpenFile to the download manager's changes.
 * OpenFile opens the tracked file once it completes and then unsubscribes.
 */
using Sydavex.services;
using Sydavex.ViewModels;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProviderBookDetail : TabDetailPage
    {
        ProviderBookDetailViewModel _vm;

        public ProviderBookDetail(long providerId, string email, string fullName)
        {
            InitializeComponent();
            // The cast requires the XAML to set a ProviderBookDetailViewModel as the binding
            // context; any other type throws InvalidCastException here.
            _vm = (ProviderBookDetailViewModel)BindingContext;

            _vm.IsBusy = true;
            _vm.ProviderId = providerId;
            _vm.PageTitle = "Provider detail";
            _vm.Email = email;
            _vm.FullName = fullName;
        }

        #region Override methods

        /// <summary>
        /// The loader stays up for the whole token request and source assignment, and GetWebView
        /// catches the call's exceptions itself, so HideLoader is reached afterwards.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Show activity indicator
            ShowLoader();

            await GetWebView();

            //Hide activity indicator
            HideLoader();
        }

        #endregion

        #region load web view method

        public async Task GetWebView()
        {
            try
            {
                // A fresh token is requested on every appearance; a null response leaves the
                // browser source unchanged and shows nothing to the user.
                var response = await App.SydavexApi.GetWebToken(Settings.Token);

                if (response != null)
                {
                    var stringToken = response.Message;
                    // For example, token "abc" and ProviderId 42 give Settings.WebURL followed by
                    // "app/ProviderDetails?webtoken=abc&id=42".
                    Browser.Source = Settings.WebURL + string.Format("app/ProviderDetails?webtoken={0}&id={1}", stringToken, _vm.ProviderId);
                }
            }
            catch (ApiException apiException)
            {
                // A 401 goes to the shared session handling, a 404 shows the not-found alert, and
                // every other status is logged and reported with a toast.
                var errorStatus = (int)apiException.StatusCode;
                //For session expired
                if (errorStatus == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(errorStatus);
                }
                else if (errorStatus == (int)HttpStatusCodeEnums.NotFound)
                {
                    await DisplayAlert(Settings.CompanyName, Settings.NotFoundMessage, "Ok");
                }
                else
                {
                    LogAPIException(apiException, "Ehr record detail", "GetWebToken and load web view api call");

                    ShowToast();
                }
            }
            catch (Exception exception)
            {
                await HandleAsyncException(exception, "Ehr record detail", "GetWebToken and load web view api call");
            }
        }

        #endregion

        #region webview method

        /// <summary>
        /// Empty until the first download starts; it then holds the path the download manager
        /// reports for that file.
        /// </summary>
        private string _path = "";

        // The link that _path was downloaded from.
        private string _pathUrl;

        /// <summary>
        /// Holds at most the single file started last; OpenFile reads its first entry.
        /// </summary>
        List<IDownloadFile> _downloads = new List<IDownloadFile>();

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var browserObject = (CustomWebView)sender;

            // On iOS the loader appears for any navigation whose URL has no '#';
            // webOnEndNavigating hides it again.
            if (Device.RuntimePlatform == Device.iOS && e.Url != null && !e.Url.Contains("#"))
            {
                ShowLoader();
            }

            try
            {
                // A null URL on Android would throw here; the catch below hides the loader and
                // shows a toast.
                if (Device.RuntimePlatform == Device.Android && e.Url.Contains("DownloadEhrAsPDF?"))
                {
                    ShowLoader();

                    // Once a file has been downloaded, later taps on the same link reopen the saved
                    // path instead of downloading again.
                    if (!string.IsNullOrEmpty(_path) && System.IO.File.Exists(_path) && _pathUrl == e.Url)
                    {
                        Device.OpenUri(new Uri(_path));
                        HideLoader();
                    }
                    else
                    {
                        var downloader = CrossDownloadManager.Current;

                        var file = downloader.CreateDownloadFile(e.Url);

                        // The header value is the page title plus ".pdf", so a page titled
                        // "Report" sends "Report.pdf".
                        file.Headers.Add("name", browserObject.PageTitle + ".pdf");

                        downloader.Start(file, true);

                        // This download is what OpenFile checks for completion, whatever else is
                        // queued.
                        _downloads = new List<IDownloadFile> { file };

                        // The path is read straight after the download starts, before the file
                        // exists, so that OpenFile and the reopen check have it ready.
                        _path = downloader.PathNameForDownloadedFile(file);
                        _pathUrl = e.Url;

                        // One handler at a time; OpenFile removes it once the file opens.
                        downloader.CollectionChanged -= OpenFile;
                        downloader.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OpenFile);
                    }
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                LogAPIException(ex, "Provider book detail", "download file");
                ShowToast();
            }
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            // Hides the loader shown by either platform branch once any navigation finishes.
            HideLoader();
        }

        private void OpenFile(object sender, EventArgs e)
        {
            // Runs on every change to the manager's collection, but acts only when the tracked
            // file reaches COMPLETED; any other status leaves the handler subscribed for the next
            // change.
            var file = _downloads.FirstOrDefault();

            if (file != null)
            {
                if (file.Status == DownloadFileStatus.COMPLETED)
                {
                    CrossDownloadManager.Current.CollectionChanged -= OpenFile;
                    ShowLoader();

                    if (!string.IsNullOrEmpty(_path))
                    {
                        Device.OpenUri(new Uri(_path));
                        HideLoader();
                    }
                    else
                    {
                        HideLoader();
                        DisplayAlert(Settings.DisplayAlertTitle, "Something went wrong please try again later.", "OK");
                    }

                    // The snapshot is cleared once the file has opened, so a change that arrives
                    // before completion keeps it for the completion event.
                    _downloads = new List<IDownloadFile>();
                }
            }
        }

        #endregion
        private async void btnCallProvider_Clicked(object sender, EventArgs e)
        {
            // Calls the user through the SignalR client, using the email and full name given to
            // the constructor.
            await App.SignalRClient.CallUser(_vm.Email, _vm.FullName);
        }
    }
}
