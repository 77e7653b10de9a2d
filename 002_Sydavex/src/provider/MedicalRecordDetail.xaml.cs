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

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MedicalRecordDetail : TabDetailPage
    {
        int count;

        private Sydavex.ViewModels.MedicalRecordDetailViewModel _vm;

        private string _path = "";

        List<IDownloadFile> _list = new List<IDownloadFile>();


        public MedicalRecordDetail(long ehrId)
        {
            InitializeComponent();
            // BindingContext is created in XAML, so it exists only after InitializeComponent.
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
                // page appears; a null response leaves the view blank with the loader still shown.
                MessageResponse res = await App.SydavexApi.GetWebToken(Settings.Token);
                if (res != null)
                {
                    var webToken = res.Message;
                    Browser.Source = Settings.WebURL + $"app/ehr?webtoken={webToken}&ehrId={_vm.EhrId}";
                }
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();
                int statusCode = (int)ex.StatusCode;
                if (statusCode == 401)
                {
                    HandleAPIException(statusCode);
                }
                else if (statusCode == 404)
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
            if (Device.RuntimePlatform == "iOS" && e.Url != null)
            {
                // On iOS an in-page anchor change does not reload the page, so showing the loader
                // for it could leave it visible.
                if (!e.Url.Contains("#"))
                {
                    ShowLoader();
                }
            }
            try
            {
                if (Device.RuntimePlatform == "Android" && e.Url.Contains("DownloadEhrAsPDF?"))
                {
                    ShowLoader();
                    // A PDF fetched earlier in this page's lifetime is reopened from disk instead
                    // of downloaded again, so _path must only be set to the downloaded file's
                    // location.
                    if (!string.IsNullOrEmpty(_path) && System.IO.File.Exists(_path))
                    {
                        Device.OpenUri(new Uri(_path));
                        HideLoader();
                    }
                    else
                    {
                        IDownloadManager manager = CrossDownloadManager.Current;

                        IDownloadFile file = manager.CreateDownloadFile(e.Url);
                        file.Headers.Add("name", webView.PageTitle + ".pdf");
                        manager.Start(file, true);

                        // The queue is captured right after Start so OpenFile checks this
                        // download's status; FirstOrDefault there takes the first queued file,
                        // which is this one only when nothing else was queued.
                        _list = manager.Queue.ToList();
                        _path = manager.PathNameForDownloadedFile(file);

                        // A handler is added on every uncached PDF link and none is removed, so
                        // repeat taps add further OpenFile calls per queue change.
                        manager.CollectionChanged += OpenFile;
                    }
                }
            }
            catch (Exception) {}
        }

        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            HideLoader();
        }

        private void OpenFile(object sender, EventArgs e)
        {
            IDownloadFile file = _list.FirstOrDefault();
            if (file != null && file.Status == DownloadFileStatus.COMPLETED)
            {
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
            }

            // The snapshot is cleared after any queue change, even when the file was not yet
            // COMPLETED, so a later change finds an empty list and opens nothing.
            _list = new List<IDownloadFile>();
            count = 0;
        }
    }
}
