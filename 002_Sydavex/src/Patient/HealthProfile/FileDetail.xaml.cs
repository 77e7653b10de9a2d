/*
 * Shows one health-profile file and lets the user open or preview it. The constructor takes the
 * view model from the page's BindingContext and stores the file id on it. OnAppearing then fetches
 * the file's details through GetFileById, but only when a reload is needed. The two click handlers
 * read the loaded Detail: one passes its bytes to a platform file viewer, the other pushes an
 * ImageFileView with either text or bytes. Unauthorized API errors go to HandleAPIException; other
 * errors are logged and reported to the user.
 */
using Sydavex.Interfaces;
using Sydavex.ViewModels.HealthProfile;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Refit;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileDetail : BasePage
    {
        FileDetailViewModel _vm;
        string _path = "";
        List<IDownloadFile> list = new List<IDownloadFile>();
        /// <summary>
        /// Resolved once, when the page is created, through the Xamarin.Forms DependencyService, so
        /// the platform supplies the viewer implementation.
        /// </summary>
        IFileViewer fileViewer = DependencyService.Get<IFileViewer>();

        public FileDetail(long fileId, bool userInd)
        {
            try
            {
                InitializeComponent();
                // InitializeComponent must leave a FileDetailViewModel in BindingContext; any
                // other type makes this cast throw, and the catch below logs the error and shows a
                // toast.
                _vm = (FileDetailViewModel)BindingContext;
                _vm.FileId = fileId;
            }
            catch (Exception ex)
            {
                LogException(ex, "file-detail", "constructor");
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // If this page is on top of the navigation stack, the flag is cleared so the fetch
                // below runs; otherwise the page counts as loaded and the fetch is skipped.
                if (this.Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }
                // IsRedirectingBack overrides that check and forces a fresh fetch, then is reset
                // so it applies to one appearance only.
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }
                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetFileById(Sydavex.services.Settings.Token, _vm.FileId);
                    HideLoader();
                    _vm.HasScreenLoaded = true;
                    _vm.IsRedirectingBack = false;
                }
            }
            catch (ApiException apiEx)
            {
                HideLoader();
                var statusCode = Convert.ToInt32(apiEx.StatusCode);
                // A 401 goes to HandleAPIException and returns without logging; any other status
                // code is logged and a generic toast is shown.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                    return;
                }
                LogException(apiEx, "file detail", "get file by id api call");
                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "file detail", "file detail - on appearing");
            }
        }

        async void downloadfile_Clicked(object sender, EventArgs e)
        {
            try
            {
                ShowLoader();
                // When ShowFileFromLocal returns false, no app could open the file; the toast is
                // posted to the main thread so it can touch the UI.
                if (!fileViewer.ShowFileFromLocal(_vm.Detail.FileName, _vm.Detail.FileData))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        DependencyService.Get<IProgressService>().ShowToast("No apps that support this file format");
                    });
                }
                HideLoader();
            }
            catch (ApiException apiEx)
            {
                HideLoader();
                var statusCode = Convert.ToInt32(apiEx.StatusCode);
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                    return;
                }
                LogException(apiEx, "file detail", "delete file api call");
                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "file detail", "file detail - delete file");
            }
        }

        async void previewfile_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This is an exact, case-sensitive match: "txt" passes FileText, while "TXT" or
                // "pdf" pass the FileData bytes instead.
                if (_vm.Detail.FileExtension == "xml" || _vm.Detail.FileExtension == "txt")
                {
                    await Navigation.PushAsync(new ImageFileView(_vm.Detail.FileText, _vm.Detail.FileName));
                }
                else
                {
                    await Navigation.PushAsync(new ImageFileView(_vm.Detail.FileData, _vm.Detail.FileName));
                }
            }
            catch (ApiException apiEx)
            {
                // Unlike the other handlers, this one never shows the loader, so this call only
                // makes sure the loader is hidden.
                HideLoader();
                var statusCode = Convert.ToInt32(apiEx.StatusCode);
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                    return;
                }
                LogException(apiEx, "file detail", "delete file api call");
                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "file detail", "file detail - delete alergy");
            }
        }
    }
}
