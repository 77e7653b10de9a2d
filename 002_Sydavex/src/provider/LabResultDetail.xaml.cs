/*
 * Shows one lab result in a web view and lets the user mark it reviewed or reopen it, depending on
 * the tab the page was opened from. Each time the page appears, OnAppearing calls GetWebView,
 * which fetches a web token and loads a labs URL built from that token and _ehrLabId. On Android,
 * webOnNavigating catches report links and hands them to the download manager, and OpenFile opens
 * the file once it is complete. _path, _pathUrl and _downloads are shared by those two handlers
 * and describe the most recent download. The two mark buttons call the API and then pop back to
 * the previous page, flagging it when it is a LabResults page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LabResultDetail : TabDetailPage
	{

        #region PRIVATE VARIABLES

        /// <summary>
        /// An empty value means no report has been downloaded yet on this page instance, which
        /// sends webOnNavigating to its second branch.
        /// </summary>
        private string _path = "";
        // The report link that _path was downloaded from.
        private string _pathUrl;
        /// <summary>
        /// Holds at most one entry, the last download started here; it is emptied once that file
        /// has been opened.
        /// </summary>
        private List<IDownloadFile> _downloads = new List<IDownloadFile>();
        
        #endregion


        /// <summary>
        /// Set once in the constructor and reused by OnAppearing every time the page appears.
        /// </summary>
        private long _ehrLabId;

        #region CONSTRUCTOR

        /// <summary>
        /// selectedTab is compared with LabResultStatus names. "PendingReview" shows the
        /// mark-reviewed button, "Reviewed" shows the mark-open button, and any other value shows
        /// flex with neither button.
        /// </summary>
        public LabResultDetail(long ehrLabId, string selectedTab)
        {
            InitializeComponent();
            ShowLoader();
            _ehrLabId = ehrLabId;
            // The page is its own binding source.
            BindingContext = this;


            if (selectedTab == LabResultStatus.PendingReview.ToString())
            {
                stackMarkasReviewedButton.IsVisible = true;
                stackMarkasReviewedButton.Padding = new Thickness(0, 20, 0, 20);
                // The id travels on the button as a string, and the click handler turns it back
                // into a long with Convert.ToInt64.
                btnMarkReviewed.ClassId = ehrLabId.ToString();
                BackgroundColor = (Color)Application.Current.Resources["pageBackgroundColor"];
            }
            else if (selectedTab == LabResultStatus.Reviewed.ToString())
            {
                stackMarkasOpenResultButton.IsVisible = true;
                stackMarkasOpenResultButton.Padding = new Thickness(0, 20, 0, 20);
                btnMarkOpenResult.ClassId = ehrLabId.ToString();
                BackgroundColor = (Color)Application.Current.Resources["pageBackgroundColor"];
            }
            else
                flex.IsVisible = true;

        }
        #endregion


        #region PROTECTED METHODS

        /// <summary>
        /// Runs on every appearance, so a fresh web token is fetched and the browser reloads each
        /// time the user returns. GetWebView has its own handlers, so these catches see only what
        /// escapes from ShowLoader or from those handlers.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                ShowLoader();

                await GetWebView(_ehrLabId);
            }
            catch (ApiException apiException)
            {
              
                HideLoader();

                // Unauthorized goes to HandleAPIException, NotFound shows an alert, and any other
                // status is logged and answered with a toast.
                var statuscode = (int)apiException.StatusCode;
                // 401 Unauthrized then handle error with auto redirect to login
                if (statuscode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statuscode);
                }
                else if (statuscode == (int)HttpStatusCodeEnums.NotFound)
                {
                    await DisplayAlert(Settings.CompanyName, Settings.NotFoundMessage, "Ok");
                }
                else
                {
                    LogAPIException(
                        apiException, 
                        "Ehr lab record detail", 
                        "GetWebToken and load web view api call call");
                    
                    ShowToast();

                    
                }
            }
            catch (Exception ex)
            {

                HideLoader();

                await HandleAsyncException(ex,
                "Ehr lab result detail",
                "GetWebToken and load web view api call event");
            }
        }

        #endregion

        #region PRIVATE METHODS

      
        // Fires when a navigation event is about to occur
        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // The sender must be a CustomWebView, because its PageTitle names the downloaded file.
            var web = (CustomWebView) sender;

            // On iOS the loader is shown for every navigation except URLs containing '#', and
            // webOnEndNavigating hides it again.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (e.Url != null && !e.Url.Contains("#"))
                    ShowLoader();
            }
            try
            {

                // Only Android intercepts report links; other platforms let the web view handle
                // them.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Any URL containing "DownloadReport?" counts as a report download.
                    if (e.Url.Contains("DownloadReport?"))
                    {
                        ShowLoader();

                        // _path keeps the local path of the last report download. If that file is
                        // still on disk and came from the same link, it is opened directly
                        // instead of being downloaded again.
                        if (!string.IsNullOrEmpty(_path))
                        {
                            // For example, tapping the same report link twice after the first
                            // download has finished opens the saved file at once, with no second
                            // download.
                            if (File.Exists(_path) && _pathUrl == e.Url)
                            {
                                Device.OpenUri(new Uri(_path));
                                HideLoader();
                            }
                            else
                            {
                                var downloadManager = CrossDownloadManager.Current;
                                var file = downloadManager.CreateDownloadFile(e.Url);
                                // The "name" header carries the file name, e.g. a page titled
                                // "CBC" gives "CBC.pdf".
                                file.Headers.Add("name", web.PageTitle + ".pdf");
                                downloadManager.Start(file, true);
                                // This download is kept so OpenFile checks its status, whatever
                                // else is queued.
                                _downloads = new List<IDownloadFile> { file };
                                // The path is recorded as soon as the download starts, so OpenFile
                                // and later taps can find the file.
                                _path = downloadManager.PathNameForDownloadedFile(file);
                                _pathUrl = e.Url;
                                // OpenFile is attached to the queue's CollectionChanged event, so
                                // it runs on every queue change until this file completes; one
                                // handler at a time.
                                downloadManager.CollectionChanged -= OpenFile;
                                downloadManager.CollectionChanged += OpenFile;
                            }
                        }
                        else
                        {
                            // First report on this page instance: the same steps as the branch
                            // above, with no earlier file to compare.
                            var downloadManager = CrossDownloadManager.Current;
                            var file = downloadManager.CreateDownloadFile(e.Url);
                            file.Headers.Add("name", web.PageTitle + ".pdf");
                            downloadManager.Start(file, true);
                            _downloads = new List<IDownloadFile> { file };
                            _path = downloadManager.PathNameForDownloadedFile(file);
                            _pathUrl = e.Url;
                            downloadManager.CollectionChanged -= OpenFile;
                            downloadManager.CollectionChanged += OpenFile;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HideLoader();
                LogAPIException(exception, "Lab result detail", "report download");
                ShowToast();
            }
        }

        /// <summary>
        /// On load end
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event args</param>
        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {

            // Ends the loader started by GetWebView or by the navigating handler once the page has
            // loaded.
            HideLoader();
        }

        /// <summary>
        /// Handles mark as reviewed click event
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event args</param>
        private async void btnMarkReviewed_Clicked(object sender, EventArgs e)
        {

            try
            {
                ShowLoader();


                // The id comes from the ClassId set in the constructor.
                var ehrLabresultId = ((Button)sender).ClassId;

                var resultMarkedAsReviewed =
                    await App.SydavexApi.MarkEhrLabResultAsReviewed(
                        Settings.Token, Convert.ToInt64(ehrLabresultId));

                HideLoader();

                // When the result is null or not successful, the loader is hidden and the page
                // stays open with no message.
                if (resultMarkedAsReviewed != null && resultMarkedAsReviewed.IsSuccess)
                {
                    // The second-to-last entry of the navigation stack is the page underneath this
                    // one. If it is LabResults, its view model's IsRedirectingBack flag is set
                    // before this page is popped.
                    var previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                    if (previousPage?.GetType().FullName == typeof(LabResults).FullName)
                        ((EhrLabResultViewModel)previousPage.BindingContext).IsRedirectingBack = true;
                    await Navigation.PopAsync();
                }


               
            }
            catch (ApiException apiException)
            {
               
                HideLoader();

                var statuscode = (int)apiException.StatusCode;
                // 401 Unauthrized then handle error with auto redirect to login
                if (statuscode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statuscode);
                }
                else
                {
                    LogAPIException(
                        apiException,
                        "Ehr lab record detail",
                        "Mark lab result as reviewed api call");
                    
                    ShowToast();

                   
                }
            }
            catch (Exception ex)
            {

                HideLoader();

                await HandleAsyncException(ex,
                    "Ehr lab result detail",
                    "mark as reviewed");
            }
        }

        /// <summary>
        /// Works the same way as btnMarkReviewed_Clicked but calls MarkEhrLabResultAsOpenResult, so
        /// the result goes back to the open state.
        /// </summary>
        private async void btnMarkOpenResult_Clicked(object sender, EventArgs e)
        {

            try
            {
                ShowLoader();


                var ehrLabresultId = ((Button)sender).ClassId;

                var resultMarkedAsOpen =
                    await App.SydavexApi.MarkEhrLabResultAsOpenResult(
                        Settings.Token, Convert.ToInt64(ehrLabresultId));

                HideLoader();

                if (resultMarkedAsOpen != null && resultMarkedAsOpen.IsSuccess)
                {
                    var previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                    if (previousPage?.GetType().FullName == typeof(LabResults).FullName)
                        ((EhrLabResultViewModel)previousPage.BindingContext).IsRedirectingBack = true;
                    await Navigation.PopAsync();
                }



            }
            catch (ApiException apiException)
            {

                HideLoader();

                var statuscode = (int)apiException.StatusCode;
                // 401 Unauthrized then handle error with auto redirect to login
                if (statuscode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statuscode);
                }
                else
                {
                    // Logs with the same labels as the mark-reviewed handler.
                    LogAPIException(
                        apiException,
                        "Ehr lab record detail",
                        "Mark lab result as reviewed api call");
                   
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();

                await HandleAsyncException(ex,
                    "Ehr lab result detail",
                    "mark as reviewed");
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// To get the web view to show lab results
        /// </summary>
        /// <param name="ehrLabId">ehr lab result id</param>
        public async Task GetWebView(long ehrLabId)
        {
            try
            {
                // The loader stays up until webOnEndNavigating hides it after the page loads, or
                // until a catch below hides it.
                ShowLoader();

                //getting response
                var response = await App.SydavexApi.GetWebToken(Settings.Token);

                //to get the web view
                if (response != null)
                {
                    // The token is read from response.Message. For ehrLabId 42 the source becomes
                    // Settings.WebURL followed by "app/labs?webtoken=<token>&ehrlabid=42".
                    var webToken = response.Message;
                    Browser.Source =
                        Settings.WebURL + string.Format("app/labs?webtoken={0}&ehrlabid={1}", webToken, ehrLabId);
                }
            }
            catch (ApiException apiException)
            {
                HideLoader();

                var statuscode = (int) apiException.StatusCode;
                // 401 Unauthrized then handle error with auto redirect to login
                if (statuscode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statuscode);
                }
                else
                {
                    LogAPIException(
                        apiException,
                        "Ehr lab record detail",
                        "GetWebToken and load web view api call call");
                    
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();

                await HandleAsyncException(ex,
                    "Ehr lab result detail",
                    "GetWebToken and load web view api call event");
            }
        }


        /// <summary>
        /// To open pdf file after download
        /// </summary>
        private void OpenFile(object sender, EventArgs e)
        {
            try
            {
                // Only the file this page started is checked. The loader is shown and hidden
                // around the open, so it is not left spinning.
                var file = _downloads.FirstOrDefault();

                // When no download is pending the list is empty and nothing happens. While the
                // file is not yet COMPLETED, the handler stays attached and checks again on the
                // next queue change.
                if (file != null)
                    if (file.Status == DownloadFileStatus.COMPLETED)
                    {
                        // Detached before opening, so later queue changes cannot open the same
                        // file a second time.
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
                            // Reached only when a completed download has no recorded path.
                            DisplayAlert(Settings.DisplayAlertTitle, "Something went wrong please try again later.",
                                "OK");
                        }

                        // The snapshot is cleared once the file has opened, so a queue change
                        // before completion keeps it for the completion event.
                        _downloads = new List<IDownloadFile>();
                    }
            }
            catch (Exception exception)
            {
                // An exception while opening is logged and answered with a toast instead of
                // reaching the download manager's event.
                HideLoader();
                LogAPIException(exception, "Lab result detail", "open downloaded report");
                ShowToast();
            }
        }

        #endregion
    }

}
