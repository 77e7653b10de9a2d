/*
 * Shows one electronic health record inside a web view and, on Android, turns the record's PDF
 * link into a device download that opens when finished. Each time the page appears, GetWebView
 * fetches a web token and loads a URL built from it and the view model's EhrId. The loader is
 * shown when loading or navigation starts and hidden when navigation ends or fails. The navigating
 * handler starts the download, stores its local path in _path and the file in _downloads, and
 * subscribes OpenFile. OpenFile then watches download-queue changes until that file completes.
 */
using Sydavex.Models;
using Sydavex.services;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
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

    public partial class MedicalRecordDetail : TabDetailPage
    {
        /// <summary>
        /// Taken from the BindingContext that the XAML sets, so the cast in the constructors needs
        /// that context to be this view model type.
        /// </summary>
        private Sydavex.ViewModels.MedicalRecordDetailViewModel _vm;

        /// <summary>
        /// Local path of the last PDF download, empty until one starts; a later tap on the link
        /// opens this file if it exists.
        /// </summary>
        private string _path = "";

        /// <summary>
        /// Holds at most the one download that OpenFile is waiting for.
        /// </summary>
        List<IDownloadFile> _downloads = new List<IDownloadFile>();


        /// <summary>
        /// Only stores the record id and sets busy; loading waits for OnAppearing.
        /// </summary>
        public MedicalRecordDetail(long ehrId)
        {
            InitializeComponent();
            _vm = (Sydavex.ViewModels.MedicalRecordDetailViewModel)BindingContext;
            _vm.IsBusy = true;
            _vm.EhrId = ehrId;
        }

        public MedicalRecordDetail(long ehrId, string title)
        {
            InitializeComponent();
            _vm = (Sydavex.ViewModels.MedicalRecordDetailViewModel)BindingContext;
            _vm.PageTitle = title;
            _vm.EhrId = ehrId;
            _vm.IsBusy = true;
        }

        /// <summary>
        /// Runs on every appearance, so coming back to the page reloads the record with a new
        /// token; GetWebView catches its own errors.
        /// </summary>
        protected async override void OnAppearing()
        {
            await GetWebView();
        }

        public async Task GetWebView()
        {
            try
            {
                ShowLoader();
                // The record page is opened with a short-lived web token fetched each time the
                // page appears; a null response leaves the view blank and hides the loader.
                MessageResponse res = await App.SydavexApi.GetWebToken(Settings.Token);
                if (res != null)
                {
                    var webToken = res.Message;
                    // Nothing is inserted between WebURL and "app/ehr", so WebURL must end with a
                    // slash; EhrId 42 ends the URL with "&ehrId=42".
                    Browser.Source = Settings.WebURL + $"app/ehr?webtoken={webToken}&ehrId={_vm.EhrId}";
                }
                else
                {
                    HideLoader();
                }
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();
                // 401 goes to the shared handler, 404 shows an alert, and any other status is
                // logged and shown as a toast.
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else if (statusCode == (int)HttpStatusCodeEnums.NotFound)
                {
                    await DisplayAlert(Settings.CompanyName, Settings.NotFoundMessage, "Ok");
                }
                else
                {
                    LogAPIException(ex, "Ehr record detail", "GetWebToken and load web view api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Ehr record detail", "GetWebToken and load web view api call");
            }
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            CustomWebView webView = (CustomWebView)sender;
            // On iOS, URLs containing "#" skip the loader.
            if (Device.RuntimePlatform == "iOS" && e.Url != null)
            {
                if (!e.Url.Contains("#"))
                {
                    ShowLoader();
                }
            }
            try
            {
                // Only on Android is a URL containing "DownloadEhrAsPDF?" sent to the download
                // manager.
                if (Device.RuntimePlatform == "Android" && e.Url.Contains("DownloadEhrAsPDF?"))
                {
                    ShowLoader();
                    // A file already downloaded is opened directly instead of being fetched again.
                    if (!string.IsNullOrEmpty(_path) && System.IO.File.Exists(_path))
                    {
                        Device.OpenUri(new Uri(_path));
                        HideLoader();
                    }
                    else
                    {
                        IDownloadManager manager = CrossDownloadManager.Current;

                        IDownloadFile file = manager.CreateDownloadFile(e.Url);
                        // The name header is the page title plus ".pdf", so a title of "Lab
                        // results" gives "Lab results.pdf".
                        file.Headers.Add("name", webView.PageTitle + ".pdf");
                        manager.Start(file, true);

                        // This download is kept so OpenFile checks its status, whatever else is
                        // queued.
                        _downloads = new List<IDownloadFile> { file };
                        // Read by OpenFile and by the reuse check above.
                        _path = manager.PathNameForDownloadedFile(file);

                        // One handler at a time; OpenFile removes it once the file opens.
                        manager.CollectionChanged -= OpenFile;
                        manager.CollectionChanged += OpenFile;
                    }
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                LogAPIException(ex, "Ehr record detail", "download medical record");
                ShowToast();
            }
        }

        /// <summary>
        /// Hides the loader after every finished navigation, including the first token URL load.
        /// </summary>
        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            HideLoader();
        }

        /// <summary>
        /// Called on every change to the download queue and acts only once the tracked file reports
        /// COMPLETED; on any other status it returns and waits for the next change.
        /// </summary>
        private void OpenFile(object sender, EventArgs e)
        {
            IDownloadFile file = _downloads.FirstOrDefault();
            if (file != null && file.Status == DownloadFileStatus.COMPLETED)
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
                    // The alert is not awaited, so the handler goes on to clear the list at once.
                    DisplayAlert(Settings.DisplayAlertTitle, "Something went wrong please try again later.", "OK");
                }

                // Cleared only once the file has opened, so a queue change before completion
                // keeps it for the completion event.
                _downloads = new List<IDownloadFile>();
            }
        }
    }
}
