/*
 * Shows a paged list of notifications held by the page's NotificationViewModel and opens the
 * record each one points to. The constructor subscribes to "RenderNotification", which reloads
 * page one. OnAppearing sends that message only when this page is on top of the navigation stack.
 * Scrolling to the last row of a full page fetches the next page and then raises PageNumber.
 * Tapping a row first marks it read, swapping in the server's copy and requesting a badge update,
 * then routes by the ids in its JSON data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifications : BasePage
    {
        NotificationViewModel _vm;
        public Notifications()
        {
            InitializeComponent();

            // BindingContext is read after InitializeComponent, and the cast throws if it holds
            // any type other than NotificationViewModel.
            _vm = (NotificationViewModel)BindingContext;

            // Restarting at page one keeps the paging rule in lstNotification_ItemAppearing
            // consistent with a fresh list.
            MessagingCenter.Subscribe<App>(this, "RenderNotification", async (sender) =>
            {
                try
                {
                    ShowLoader();

                    await Task.Delay(80);

                    _vm.PageNumber = 1;

                    await _vm.GetNotifications(_vm.PageNumber, _vm.PageSize);

                    // HasScreenLoaded is set only after a successful fetch, so a failed load
                    // leaves it false.
                    _vm.HasScreenLoaded = true;

                    HideLoader();
                }
                catch (ApiException apiEx)
                {
                    HideLoader();

                    // A 401 goes to the base page's handler; every other status is logged and a
                    // toast is shown.
                    int statusCode = (int)apiEx.StatusCode;

                    if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {
                        HandleAPIException(statusCode);
                    }
                    else
                    {
                        LogException(apiEx, "notification", "get notifications api call");

                        ShowToast();
                    }
                }
                catch (Exception ex)
                {
                    HideLoader();

                    await HandleAsyncException(ex, "notifications", "OnAppearing event");
                }
            });
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Compares this page with the top of the stack, so a page still covered by another
                // does not reload. An empty stack makes the index -1, and the resulting exception
                // falls into the general catch.
                if (Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }

                // Right after the check above, this is true only when the page is on top.
                if (!_vm.HasScreenLoaded)
                {
                    MessagingCenter.Send<App>((App)Application.Current, "RenderNotification");
                }
            }
            catch (ApiException apiEx)
            {
                HideLoader();

                int statusCode = (int)apiEx.StatusCode;

                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(apiEx, "notification", "get notifications api call");

                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();

                await HandleAsyncException(ex, "notifications", "OnAppearing event");
            }
        }

        public async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The loader is shown before any branch runs, so each path below ends with
                // HideLoader.
                ShowLoader();

                // A non-Notification item gives null here, and the later member access lands in
                // the general catch.
                Notification notification = e.Item as Notification;

                //deselect listview item
                ((ListView)sender).SelectedItem = null;

                // Only unread rows cause the mark-read call. An exception from it skips the
                // navigation below.
                if (!Convert.ToBoolean(notification.ReadFlag))
                {
                    await MarkNotificationAsRead(notification.NotificationId);
                }

                if (notification.DataColumn != null)
                {
                    // DataColumn holds JSON, and the first id with a value decides the target in
                    // this order: lab, record, file, message.
                    NotificationDetail comingDataObj = JsonConvert.DeserializeObject<NotificationDetail>(notification.DataColumn);

                    //Check for ehr lab id cause if we got that, it should be lab wuth highest precendence
                    if (comingDataObj.EhrLabId.HasValue)
                    {
                        EhrLabResult ehrLabResult = await App.SydavexApi.GetLabResultById(Settings.Token, comingDataObj.EhrLabId.Value);
                        HideLoader();

                        if (ehrLabResult != null)
                        {

                            // The review state picks the status string that LabResultDetail opens
                            // with.
                            if (ehrLabResult.IsReviewed)
                            {
                                await Navigation.PushAsync(new LabResultDetail(comingDataObj.EhrLabId.Value, LabResultStatus.Reviewed.ToString()));
                            }
                            else
                            {
                                await Navigation.PushAsync(new LabResultDetail(comingDataObj.EhrLabId.Value, LabResultStatus.PendingReview.ToString()));
                            }
                        }
                    }
                    else if (comingDataObj.EhrId.HasValue)
                    {
                        MedicalRecord record = await App.SydavexApi.GetEhrById(Settings.Token, comingDataObj.EhrId.Value);
                        HideLoader();

                        if (record != null)
                        {

                            // Without access the user may request it. The confirmation appears
                            // only when the request returns a non-null response.
                            if (!record.HasAccess)
                            {
                                bool result = await DisplayAlert(Settings.DisplayAlertTitle, "You do not have access to this medical record.\nWould you like to request access?", "Request", "Cancel");

                                if (result)
                                {
                                    ShowLoader();

                                    var accessResponse = await App.SydavexApi.RequestEhrAccess(Settings.Token, comingDataObj.EhrId.Value);
                                    HideLoader();

                                    if (accessResponse != null)
                                    {

                                        await DisplayAlert(Settings.DisplayAlertTitle, "Access request sent successfully", "Continue");
                                    }
                                }
                            }
                            else
                            {
                                await Navigation.PushAsync(new MedicalRecordDetail(Convert.ToInt64(comingDataObj.EhrId), record.EhrName));
                            }
                        }
                    }
                    else if (comingDataObj.EhrFileId.HasValue)
                    {
                        // A file id only hides the loader and opens nothing.
                        HideLoader();
                    }
                    else if (comingDataObj.MessageId.HasValue)
                    {
                        // The fetched message is used only as an existence check; MessageView gets
                        // the id and opens it as Inbox.
                        MessageByIdModel res = await App.SydavexApi.GetMessageById(Settings.Token, comingDataObj.MessageId.Value);

                        HideLoader();

                        if (res != null)
                        {
                            await Navigation.PushAsync(new MessageView(Convert.ToInt64(comingDataObj.MessageId), MessagesType.Inbox));
                        }
                    }
                    else
                        HideLoader();
                }
                else
                    HideLoader();
            }
            catch (ApiException apiEx)
            {
                HideLoader();

                int statusCode = (int)apiEx.StatusCode;

                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else if (statusCode == (int)HttpStatusCodeEnums.NotFound)
                {
                    // A 404 from any lookup in this handler shows the not-found alert instead of a
                    // toast.
                    await DisplayAlert(Settings.CompanyName, Settings.NotFoundMessage, "Ok");
                }
                else
                {
                    LogException(apiEx, "notification", "OnItemTabbed click event");

                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();

                await HandleAsyncException(ex, "notifications", "OnItemTabbed event");
            }
        }

        private async void lstNotification_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // With no rows there is nothing to page from.
                if (_vm.NotificationList.Count == 0)
                {
                    return;
                }

                // Fetches only when the loaded count fills every page so far and the visible row
                // is the last one, matched by NotificationId. For example, with PageSize 10 and
                // PageNumber 2, row 20 of 20 fetches page 3. If page 3 brings the list to 25 rows,
                // PageNumber becomes 3, and 25 < 30 stops further fetches.
                if ((_vm.NotificationList.Count >= (_vm.PageNumber * _vm.PageSize)) && ((Notification)e.Item).NotificationId == _vm.NotificationList[(_vm.NotificationList.Count - 1)].NotificationId)
                {
                    // PageNumber is raised only after the next page has loaded, so a failed fetch
                    // is tried again when the last row next appears.
                    ShowLoader();

                    await _vm.GetNotifications(_vm.PageNumber + 1, _vm.PageSize);

                    _vm.PageNumber++;

                    HideLoader();
                }
            }
            catch (ApiException apiEx)
            {
                HideLoader();

                int statusCode = (int)apiEx.StatusCode;

                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(apiEx, "notification", "lstNotification_ItemAppearing - GetNotifications api call");

                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();

                await HandleAsyncException(ex, "notifications", "lstNotification_ItemAppearing event");
            }
        }

        /// <summary>
        /// Any API exception propagates to OnItemTabbed's catch blocks.
        /// </summary>
        private async Task MarkNotificationAsRead(long id)
        {
            Notification result = await App.SydavexApi.MarkNotificationAsRead(Settings.Token, id);

            if (result != null)
            {
                // The row is found by id rather than by the tapped object, and replacing it at the
                // same index swaps in the server's copy of the notification.
                Notification notification = _vm.NotificationList.FirstOrDefault(x => x.NotificationId == id);

                if (notification != null)
                {
                    int index = _vm.NotificationList.IndexOf(notification);

                    // The returned copy gets CreatedAtText rebuilt as "Sent: MM/dd/yy - hh:mm tt"
                    // in local time. When CreatedAt is null, the text is left as the server sent
                    // it.
                    if (result.CreatedAt != null)
                    {
                        result.CreatedAtText = $"Sent: {result.CreatedAt.Value.ToLocalTime().ToString("MM/dd/yy")} - {result.CreatedAt.Value.ToLocalTime().ToString("hh:mm tt")}";
                    }

                    _vm.NotificationList[index] = result;
                }

                // The badge update is sent after any successful mark, even when the row is no
                // longer in the list.
                MessagingCenter.Send<App>((App)Application.Current, "UpdateBadge");
            }
        }
    }
}
