/*
 * Fetches a web token and builds the current person's health-profile report URL. On iOS it loads
 * that URL in the web view. On Android it queues the PDF with the download manager and pops the
 * page. The started download and its expected path live in fields that OpenFile reads when the
 * manager's queue changes, so the file opens once it completes. If a later request finds the file
 * already at the saved path, it opens that file instead of downloading again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DownloadHealthProfile : TabDetailPage
	{
		/// <summary>
		/// View model taken from the XAML binding context; it supplies PersonId for the report URL
		/// and PageTitle for the header.
		/// </summary>
		DownloadHealthProfileViewModel _vm;
        /// <summary>
        /// Stays empty until a download starts, then keeps the target path so later requests can
        /// reuse the file on disk.
        /// </summary>
        string _path = "";
        /// <summary>
        /// Holds at most the one file this page started; OpenFile checks only its first element.
        /// </summary>
        List<IDownloadFile> _downloads = new List<IDownloadFile>();
		public DownloadHealthProfile()
		{
			InitializeComponent ();
            // Assumes the XAML sets BindingContext to this view model type; any other type throws
            // InvalidCastException here.
            _vm = (DownloadHealthProfileViewModel)BindingContext;
            _vm.IsBusy = true;
            _vm.PersonId = Settings.PersonId;
        }

        public DownloadHealthProfile(string title)
        {
            InitializeComponent();
            _vm = (DownloadHealthProfileViewModel)BindingContext;
            _vm.PageTitle = title;
            _vm.PersonId = Settings.PersonId;
            _vm.IsBusy = true;
        }

        /// <summary>
        /// Runs on every appearance, so a fresh web token is requested each time; GetWebView
        /// catches its own exceptions because this async void override cannot be awaited.
        /// </summary>
        protected override async void OnAppearing()
        {
            await GetWebView();
        }

        public async Task GetWebView()
        {
            try
            {
                this.ShowLoader();
                var res = await App.SydavexApi.GetWebToken(Settings.Token);
                // A null response skips both platform branches.
                if (res != null)
                {
                    var webToken = res.Message;
                    // With PersonId 42 the query ends in "?webtoken=<token>&personId=42", where
                    // the token is the response's Message.
                    var url = Settings.WebURL + "app/healthprofile/downloadreport?webtoken=" + webToken + "&personId=" + _vm.PersonId;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // On iOS the web view's navigation events then show and hide the loader.
                        Browser.Source =url;
                    }
                    try
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            ShowLoader();
                            // Downloads again when no path is recorded yet or the file at that
                            // path has been deleted.
                            if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
                            {
                                var manager = CrossDownloadManager.Current;
                                var file = manager.CreateDownloadFile(url);
                                // For PersonId 42 the name header is "42.pdf".
                                file.Headers.Add("name", Settings.PersonId + ".pdf");
                                manager.Start(file, true);
                                _downloads = new List<IDownloadFile> { file };
                                // The path is taken right after the download starts, before it
                                // completes, so OpenFile knows where to look.
                                _path = manager.PathNameForDownloadedFile(file);
                                // One handler at a time; OpenFile removes it once the file opens.
                                manager.CollectionChanged -= OpenFile;
                                manager.CollectionChanged += OpenFile;
                            }
                            else
                            {
                                // The file already exists at the saved path, so it opens without
                                // downloading.
                                Device.OpenUri(new Uri(_path));
                                HideLoader();
                            }
                            // Android pops the page right after starting or opening the download,
                            // so the page stays subscribed to queue changes until the file opens.
                            await Navigation.PopAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.HideLoader();
                        await this.HandleAsyncException(ex, "Ehr record detail", "download health profile report");
                    }
                }
            }
            catch (Refit.ApiException ex)
            {
                this.HideLoader();
                // The status code is cast to int so it can be compared with the enum values below.
                var statusCode = (int)ex.StatusCode;

                // A 401 goes to HandleAPIException and a 404 shows the not-found alert; any other
                // status is logged and shown as a toast.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    this.HandleAPIException(statusCode);
                }
                else if (statusCode == (int)HttpStatusCodeEnums.NotFound)
                {
                    await this.DisplayAlert(Settings.CompanyName, Settings.NotFoundMessage, "Ok");
                }
                else
                {
                    this.LogAPIException(ex, "Ehr record detail", "GetWebToken and load web view api call");
                    this.ShowToast();
                }
            }
            catch (Exception e)
            {
                this.HideLoader();
                await this.HandleAsyncException(e, "Ehr record detail", "GetWebToken and load web view api call");
            }
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Casts to CustomWebView because the Android branch reads its PageTitle to name the
            // file.
            var web = (CustomWebView)sender;
            if (Device.RuntimePlatform == "iOS" && e.Url != null)
            {
                // Links that contain "#" do not show the loader on iOS.
                if (!e.Url.Contains("#"))
                {
                    this.ShowLoader();
                }
            }
            try
            {
                if (Device.RuntimePlatform == "Android")
                {
                    ShowLoader();
                    // Same reuse rule as GetWebView, but it downloads the URL being navigated to.
                    if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
                    {
                        var manager = CrossDownloadManager.Current;
                        var file = manager.CreateDownloadFile(e.Url);
                        // The file is named after the web view's PageTitle instead of the person
                        // id.
                        file.Headers.Add("name", web.PageTitle + ".pdf");
                        manager.Start(file, true);
                        _downloads = new List<IDownloadFile> { file };
                        _path = manager.PathNameForDownloadedFile(file);
                        manager.CollectionChanged -= OpenFile;
                        manager.CollectionChanged += OpenFile;
                    }
                    else
                    {
                        Device.OpenUri(new Uri(_path));
                        HideLoader();
                    }
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                LogAPIException(ex, "Ehr record detail", "download health profile report");
                ShowToast();
            }
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            // Hides the loader after every completed navigation, including navigations to "#"
            // links that never showed it.
            this.HideLoader();
        }

        private void OpenFile(object sender, EventArgs e)
		{
			// Only the file this page started is checked, so another download in the same queue
			// is not what gets opened here.
			var file = _downloads.FirstOrDefault();
			// Queue changes before completion fail this check and leave the handler subscribed.
			if (file != null && file.Status == DownloadFileStatus.COMPLETED)
			{
                    CrossDownloadManager.Current.CollectionChanged -= OpenFile;
                    ShowLoader();
		        // An empty path here means no target was recorded, so the user sees an alert
		        // instead.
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
				// Cleared only once the file has opened, so a queue change before completion
				// keeps it for the completion event.
				_downloads = new List<IDownloadFile>();
			} 
		}
    }  
}
