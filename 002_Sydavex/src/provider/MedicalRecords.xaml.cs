/*
 * Shows the medical records shared for one person and lets the user open them. The constructor
 * stores the person and marks the screen for loading. OnAppearing then fetches page 1 through the
 * view model, and SharedMedicalRecords_ItemAppearing fetches later pages as the user scrolls to
 * the last row. Tapping a row asks the API for that record's current access state. The app then
 * opens the detail page, reports that a request is pending, or offers to request access. All three
 * handlers share Page, PageSize, LoadScreen and SharedMedicalRecordsList on the view model.
 */
using System;
using System.Linq;
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Sydavex.Helpers;

namespace Sydavex.provider
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalRecords : BasePage
    {
        /// <summary>
        /// View model taken from the XAML BindingContext. It holds the paging state and the list
        /// that every handler reads and updates.
        /// </summary>
        MedicalRecordViewModel _vm;

        public MedicalRecords(Guid personId)
        {
            try
            {
                InitializeComponent();
                // The cast requires the XAML to set the BindingContext to a
                // MedicalRecordViewModel.
                _vm = (MedicalRecordViewModel)BindingContext;
                _vm.PersonId = personId;
                _vm.Page = 1;
                // Setting LoadScreen makes the first OnAppearing fetch page 1.
                _vm.LoadScreen = true;
            }
            catch (Exception)
            {
            }
        }

        public async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = (Models.MedicalRecord)e.Item;
                ((ListView)sender).SelectedItem = null;
                ISydavexApi api = App.SydavexApi;

                ShowLoader();
                // The access state is read fresh from the server instead of from the tapped list
                // item, which may be out of date.
                var response = await api.GetEhrById(Settings.Token, item.EhrId);
                if (response != null)
                {
                    HideLoader();
                    if (!response.HasAccess)
                    {
                        // The pending message appears only when both the list item and the server
                        // report PendingAccess. Any other status offers a new access request.
                        if (item.EhrShareStatusId == response.EhrShareStatusId && response.EhrShareStatusId == (int)Helpers.EhrShareStatus.PendingAccess)
                        {
                            await DisplayAlert(Settings.DisplayAlertTitle, "Access to this Medical Record is \npending, waiting for Patient's approval.", "Continue");
                        }
                        else
                        {
                            bool answer = await DisplayAlert(Settings.DisplayAlertTitle, "You do not have access to this medical record.\nWould you like to request access?", "Request", "Cancel");
                            if (answer)
                            {
                                ShowLoader();
                                var data = await api.RequestEhrAccess(Settings.Token, item.EhrId);
                                HideLoader();
                                if (data != null)
                                {
                                    // The row is matched by the tapped item's EhrShareId and
                                    // replaced with the returned record so it shows the new
                                    // status. If no row matches, the list stays unchanged.
                                    var oldItem = _vm.SharedMedicalRecordsList.FirstOrDefault(x => x.EhrShareId == item.EhrShareId);
                                    if (oldItem != null)
                                    {
                                        var index = _vm.SharedMedicalRecordsList.IndexOf(oldItem);
                                        _vm.SharedMedicalRecordsList[index] = data;
                                    }
                                    await DisplayAlert(Settings.DisplayAlertTitle, "Access request sent successfully", "Continue");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Here the match uses the server response's EhrShareId. The row is
                        // refreshed before the app navigates to the detail page.
                        var oldItem = _vm.SharedMedicalRecordsList.FirstOrDefault(x => x.EhrShareId == response.EhrShareId);
                        if (oldItem != null)
                        {
                            var index = _vm.SharedMedicalRecordsList.IndexOf(oldItem);
                            _vm.SharedMedicalRecordsList[index] = response;
                        }
                        await Navigation.PushAsync(new MedicalRecordDetail(item.EhrId, item.EhrTypeName));
                    }
                }
            }catch(ApiException apiException)
            {
                HideLoader();
                // The HTTP status is compared as an int with the app's enum. Unauthorized goes to
                // HandleAPIException and NotFound shows a message. Any other status is logged and
                // a toast is shown.
                switch ((int)apiException.StatusCode)
                {
                    case (int)HttpStatusCodeEnums.Unauthorized:
                        HandleAPIException((int)apiException.StatusCode);
                        break;
                    case (int)HttpStatusCodeEnums.NotFound:
                        await DisplayAlert(Settings.CompanyName, Settings.NotFoundMessage, "Ok");
                        break;
                    default:
                        LogException(apiException, "medical record", "On item tabbed event");
                        ShowToast();
                        break;
                }
            }
            catch(Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "medical record", "item tabbed event");
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // LoadScreen is cleared only after a successful load. Returning from the detail
                // page therefore does not reload the list, while a failed load is tried again on
                // the next appearance.
                if (_vm.LoadScreen)
                {
                    // Page is reset so that paging restarts from the first page.
                    _vm.Page = 1;
                    ShowLoader();
                    await _vm.GetSharedMedicalRecords(_vm.PersonId, _vm.Page, _vm.PageSize);
                    HideLoader();
                    _vm.LoadScreen = false;
                }
            }
            catch (ApiException apiException)
            {
                HideLoader();
                switch ((int)apiException.StatusCode)
                {
                    case (int)HttpStatusCodeEnums.Unauthorized:
                        HandleAPIException((int)apiException.StatusCode);
                        break;
                    default:
                        LogException(apiException, "medical record", "on item appearing GetSharedMedicalRecords");
                        ShowToast();
                        break;
                }
            }
            catch(Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "medical record", "listview on appearing");
            }
        }
        private async void SharedMedicalRecords_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // An empty list has no last row to page from.
                if (_vm.SharedMedicalRecordsList.Count == 0)
                {
                    return;
                }

                // More records are requested only when the list holds at least Page × PageSize
                // items and the appearing row is the last one. For example, with Page 2 and
                // PageSize 10, paging needs at least 20 rows. With 17 rows the last page came back
                // short, so no further request is made.
                if (_vm.SharedMedicalRecordsList.Count >= (_vm.Page * _vm.PageSize)
                    && (e.Item as Models.MedicalRecord).EhrShareId == _vm.SharedMedicalRecordsList[_vm.SharedMedicalRecordsList.Count - 1].EhrShareId)
                {
                    // The request asks for the page after the ones already loaded; Page is
                    // advanced only once it has loaded, so a failed fetch is tried again.
                    ShowLoader();
                    await _vm.GetSharedMedicalRecords(_vm.PersonId, _vm.Page + 1, _vm.PageSize);
                    // For example, after page 3 loads, Page goes from 2 to 3, so the threshold
                    // becomes 30 rows.
                    _vm.Page++;
                    HideLoader();
                }
            }
            catch (ApiException apiException)
            {
                HideLoader();
                switch ((int)apiException.StatusCode)
                {
                    case (int)HttpStatusCodeEnums.Unauthorized:
                        HandleAPIException((int)apiException.StatusCode);
                        break;
                    default:
                        // Paging failures leave Page unchanged, so scrolling to the last row again
                        // repeats the same request.
                        LogException(apiException, "medical record", "shared medical record paging on listview item appearing");
                        ShowToast();
                        break;
                }
            }
            catch(Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "medical record", "listview item appearing");
            }
        }
    }
}
