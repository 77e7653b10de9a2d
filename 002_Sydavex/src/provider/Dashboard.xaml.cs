/*
 * Runs the provider home page: a patient search by name and optional date of birth, shortcuts to
 * other screens, toolbar buttons and badge counts. The constructor builds the view model that the
 * XAML binds to, with commands that route back to page methods. It also subscribes to app-wide
 * MessagingCenter messages for refreshing, opening a tapped push notification and updating badges.
 * Finally it starts a token fetch that creates App.SignalRClient. OnAppearing waits for that
 * fetch, starts the connection, loads the home summary and pushes badge counts in a different way
 * on Android than on other platforms. API failures arrive as Refit.ApiException and are split by
 * status code: 401 goes to HandleAPIException, anything else is logged and shown as a toast.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using Sydavex.CustomRendrer;
using Sydavex.Helpers;
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.SignalR;
using Sydavex.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : BasePage
    {
        /// <summary>
        /// Binding context for the page. Its LoadScreen flag tells OnAppearing whether to show the
        /// loader. The flag is set here and by RefreshHomeScreen, and cleared once the loader has
        /// been shown.
        /// </summary>
        private PatientLookUpViewModel _vm;
        /// <summary>
        /// Completes once the token response has been handled. OnAppearing awaits it so that
        /// App.SignalRClient is assigned before StartConnection is called.
        /// </summary>
        private Task _signalRClientCreated;

        public Dashboard()
        {
            InitializeComponent();

            // The XAML binds to these commands, so search and validation alerts run in this page,
            // which owns navigation and dialogs.
            _vm = new PatientLookUpViewModel
            {
                ShowAlertCommand = new RelayCommand(ShowAlert),
                SearchCommand = new RelayCommand(btnSearch_Clicked)
            };

            _vm.LoadScreen = true;
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();

            // Finishing the name entry runs the view model's validation; its result is not read
            // here.
            patientName.Completed+= async (sender, e) =>
            {
                await _vm.ValidateAsync();
            };

            BindingContext = _vm;

            // Only on iOS, and only while the toolbar is still empty, a Sign out button is added.
            // No other platform gets a sign-out item from this page.
            if (Device.RuntimePlatform == "iOS" && this.ToolbarItems.Count == 0)
            {

                ToolbarItem signoutButton = new ToolbarItem
                {

                    Text = "Sign out",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary

                };

                signoutButton.Clicked += signout_clicked;
                this.ToolbarItems.Add(signoutButton);
            }

            //subscriber
            MessagingCenter.Subscribe<App>(((App)Application.Current), "RefreshHomeScreen", async (sender) =>
            {
                try
                {
                    // Only sets the flag. The loader and the reload happen on the next
                    // OnAppearing.
                    _vm.LoadScreen = true;
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "patient dashboard", "RefreshHomeScreen event");
                }
            });

            MessagingCenter.Subscribe<App, string>(((App)Application.Current), "OpenNotification", async (sender, data) =>
            {
                try
                {
                    // Runs only while signed in. With no token, the tapped notification is
                    // ignored.
                    if (!string.IsNullOrEmpty(Settings.Token))
                    {
                        if (!string.IsNullOrEmpty(data))
                        {
                            // The payload is JSON. Its ids are checked in a fixed order:
                            // notificationTypeId, EhrLabId, EhrId, EhrFileId, then MessageId. The
                            // first non-null id decides the target, so a payload with both
                            // EhrLabId and MessageId opens the lab result.
                            NotificationDetail notificationDetail = JsonConvert.DeserializeObject<NotificationDetail>(data);

                            ISydavexApi norrorioApi = App.SydavexApi;

                            if (notificationDetail.notificationTypeId != null)
                            {
                                // Only TelemedicineCall is handled. Any other type id does
                                // nothing.
                                switch (notificationDetail.notificationTypeId)
                                {
                                    case (int)NotificationTypes.TelemedicineCall:
                                        // The connection is started before NotificationClick
                                        // passes the callee username and message to the client.
                                        await App.SignalRClient.StartConnection();
                                        App.SignalRClient.NotificationClick(notificationDetail.calleeUsername, notificationDetail.message);
                                        break;
                                }
                            }
                            else if (notificationDetail.EhrLabId != null)
                            {
                                // If the API call throws, Hide is skipped and the catch blocks
                                // below call HideLoader instead.
                                DependencyService.Get<IProgressService>().Show("Loading");
                                var labResult = await norrorioApi.GetLabResultById(Settings.Token, notificationDetail.EhrLabId.Value);
                                DependencyService.Get<IProgressService>().Hide();
                                if (labResult != null)
                                {
                                    // IsReviewed picks the status string passed to
                                    // LabResultDetail: Reviewed or PendingReview. A null result
                                    // opens nothing.
                                    if (labResult.IsReviewed)
                                        await Navigation.PushAsync(new LabResultDetail(notificationDetail.EhrLabId.Value, LabResultStatus.Reviewed.ToString()));
                                    else
                                        await Navigation.PushAsync(new LabResultDetail(notificationDetail.EhrLabId.Value, LabResultStatus.PendingReview.ToString()));
                                }
                            }
                            else if (notificationDetail.EhrId != null)
                            {
                                DependencyService.Get<IProgressService>().Show("Loading");
                                var ehr = await norrorioApi.GetEhrById(Settings.Token, notificationDetail.EhrId.Value);
                                DependencyService.Get<IProgressService>().Hide();
                                if (ehr != null)
                                {
                                    // With access, the record opens directly. Without it, the user
                                    // is offered an access request.
                                    if (ehr.HasAccess)
                                    {
                                        await Navigation.PushAsync(new MedicalRecordDetail(Convert.ToInt64(notificationDetail.EhrId), ehr.EhrName));
                                    }
                                    else
                                    {
                                        var requestAccess =
                                            await DisplayAlert
                                            (
                                                 Settings.DisplayAlertTitle,
                                                 "You do not have access to this medical record.\nWould you like to request access?",
                                                 "Request",
                                                 "Cancel"
                                             );

                                        if (requestAccess)
                                        {
                                            DependencyService.Get<IProgressService>().Show("Loading");
                                            var emrAccessResult = await norrorioApi.RequestEhrAccess(Settings.Token, notificationDetail.EhrId.Value);
                                            DependencyService.Get<IProgressService>().Hide();

                                            // The confirmation appears only for a non-null result.
                                            // A null result ends silently.
                                            if (emrAccessResult != null)
                                            {
                                                await DisplayAlert(Settings.DisplayAlertTitle, "Access request sent successfully", "Continue");
                                            }
                                        }
                                    }
                                }

                            }
                            else if (notificationDetail.EhrFileId != null)
                            {
                                //Open Ehr notification list
                                await Navigation.PushAsync(new Notifications());
                            }
                            else if (notificationDetail.MessageId != null)
                            {
                                // MessageId is converted to long and opened as an inbox message.
                                await Navigation.PushAsync(new MessageView(Convert.ToInt64(notificationDetail.MessageId), MessagesType.Inbox));
                            }
                            else
                            {
                                //Notification List
                                await Navigation.PushAsync(new Notifications());
                            }
                        }
                        else
                        {
                            // An empty payload falls back to the notification list.
                            await Navigation.PushAsync(new Notifications());
                        }
                    }
                }
                catch (Refit.ApiException ex)
                {
                    HideLoader();
                    // The status code is compared as an int: 401 goes to HandleAPIException, 404
                    // shows Settings.NotFoundMessage, and any other code is logged and shown as a
                    // toast.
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
                        LogException(ex, "patient dashboard", "OpenNotification event");
                        ShowToast();
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure shows a toast and is reported to App Center Crashes with
                    // an attribute dictionary.
                    HideLoader();
                    DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    var attributes = new Dictionary<string, string>
                        {
                            {"screen", "master page"},
                            {"error", "ScheduleReminderPopup call"},
                        };
                    Crashes.TrackError(ex, attributes);
                }
            });

            MessagingCenter.Subscribe<App, string>(((App)Application.Current), "MessageBadgeCount", async (sender, value) =>
            {
                try
                {
                    // The badge text is set on the main thread, and only when MainPage is a
                    // TabPage; otherwise the value is dropped.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var tabPage = Application.Current.MainPage as TabPage;
                        if (!(tabPage is null)) tabPage.BadgeText = value;
                    });
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "patient dashboard", "RefreshHomeScreen event");
                }
            });

            MessagingCenter.Subscribe<App>(((App)Application.Current), "UpdateBadge", async (sender) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(Settings.Token))
                    {
                        ISydavexApi norrorioApi = App.SydavexApi;

                        // The two unread counts are fetched one after the other with the same
                        // token.
                        var notificationCountResponse = await norrorioApi.GetUnreadNotifictionCount(Settings.Token);

                        var ehrMessageCountResponse = await norrorioApi.GetUnreadMessageCount(Settings.Token);

                        // Android forwards the message count as UpdateUnreadMessageBadgeText.
                        // Other platforms send MessageBadgeCount, which the subscriber above
                        // handles. The app icon badge is the sum of both counts: for example, "3"
                        // notifications and "2" messages give 5. A non-numeric count throws in
                        // Convert and lands in the catch block.
                        if (Device.RuntimePlatform == "Android")
                        {
                            MessagingCenter.Send<App, string>(((App)Application.Current), "UpdateUnreadMessageBadgeText", ehrMessageCountResponse.UnreadMessages);
                        }
                        else
                        {
                            MessagingCenter.Send<App, string>(((App)Application.Current), "MessageBadgeCount", ehrMessageCountResponse.UnreadMessages);
                            long iconBadgeValue = Convert.ToInt64(notificationCountResponse.UnreadNotifications) + Convert.ToInt64(ehrMessageCountResponse.UnreadMessages);
                            MessagingCenter.Send<App, long>((App)Application.Current, "UpdateApplicationBadgeCount", iconBadgeValue);
                        }
                    }
                    else
                    {
                        // With no token, the login screen replaces the whole main page.
                        Application.Current.MainPage = new LoginScreen();
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    var attributes = new Dictionary<string, string>
                    {
                        {"screen", "master page"},
                        {"error", "ScheduleReminderPopup call"},
                    };
                    Crashes.TrackError(ex, attributes);
                }
            });

            // Fetched without blocking the UI thread; OnAppearing waits for it before connecting.
            _signalRClientCreated = App.SydavexApi.GetEmrAccessToken(Settings.Token).ContinueWith(task =>
            {
                // GetResult rethrows a failed fetch, which faults _signalRClientCreated so that
                // awaiting it in OnAppearing reaches its catch blocks. The continuation runs on
                // the synchronization context captured here. On an unsuccessful response,
                // App.SignalRClient is left as it was.
                var response = task.GetAwaiter().GetResult();
                if (response.IsSuccess)
                    App.SignalRClient = new SignalRClient(response.Message);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        protected override async void OnAppearing()
        {
            // Hands this page's navigation to telemedicine support every time the page appears.
            App.TelemedicineAppSupport.SetNavigation(Navigation);
            try
            {
                // The token is fetched once per page instance. On later appearances this task is
                // already complete, so the await returns at once.
                await _signalRClientCreated;
                await App.SignalRClient.StartConnection();
                // On iOS the button goes into LeftToolbarItems, so it is built once. Elsewhere
                // LeftToolbarItems stays empty and this block runs on every appearance; the
                // ToolbarItems.Count check keeps a second button from being added.
                if (this.LeftToolbarItems.Count == 0)
                {
                    ToolbarItem notificationButton = new ToolbarItem
                    {
                        Text = "Create",
                        Icon = "Notification",
                        Priority = 1,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async (r) =>
                        {
                            await Navigation.PushAsync(new Notifications());
                        })
                    };

                    // On iOS, ToolbarItems already holds Sign out, so the notification button goes
                    // to the left side instead.
                    if (Device.RuntimePlatform != "iOS" && this.ToolbarItems.Count == 0)
                    {
                        this.ToolbarItems.Add(notificationButton);
                    }
                    else if (Device.RuntimePlatform == "iOS")
                    {
                        LeftToolbarItems.Add(notificationButton);
                    }
                }

                // The loader is shown only on the first appearance or after a RefreshHomeScreen
                // message.
                if (_vm.LoadScreen)
                {
                    ShowLoader();
                    _vm.LoadScreen = false;
                }

                // Captures the text before the reload. On non-Android platforms the badge is
                // redrawn only if the reload changed it, compared case-insensitively.
                string notificationCountText = _vm.TotalUnreadNotificationsText;
                // Awaited, so a failed load reaches the catch blocks below and the loader is
                // hidden only once the summary has loaded.
                await Task.Run(async () => {
                    await _vm.GetProviderHomeSummaryInfo();
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        // Android uses the first toolbar item, which is the notification button
                        // added above while the toolbar was empty.
                        DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, this.ToolbarItems.First(), _vm.TotalUnreadNotificationsText, Color.Red, Color.White);
                        MessagingCenter.Send<App, string>(((App)Application.Current), "UpdateUnreadMessageBadgeText", _vm.TotalUnreadMessagesCount);
                    }
                    else
                    {
                        if (!string.Equals(notificationCountText, _vm.TotalUnreadNotificationsText, StringComparison.OrdinalIgnoreCase))
                        {
                            DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, LeftToolbarItems.First(), _vm.TotalUnreadNotificationsText, Color.Red, Color.White);
                        }

                        MessagingCenter.Send<App, string>(((App)Application.Current), "MessageBadgeCount", _vm.TotalUnreadMessagesCount);
                        // The view model's IconBadgeValue becomes the app icon badge.
                        MessagingCenter.Send<App, long>(((App)Application.Current), "UpdateApplicationBadgeCount", _vm.IconBadgeValue);
                    }
                });

                // Called even when the loader was not shown on this appearance.
                HideLoader();
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();

                // 401 goes to HandleAPIException. Other codes are logged and shown as a toast,
                // with no 404 case here.
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(ex, "patient dashboard", "Dashboard OnAppearing GetProviderHomeSummary api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "patient dashboard", "item OnAppearing event");
            }
        }

        /// <summary>
        /// The date of birth is sent as MM/dd/yyyy in the invariant culture: for example, 5 March
        /// 1980 becomes "03/05/1980". It is null when no date is picked.
        /// </summary>
        private async void btnSearch_Clicked()
        {
            try
            {
                string selectedDate = null;
                if (patientDob.NullableDate.HasValue)
                {
                    selectedDate = patientDob.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                }

                // The analytics event carries the typed name and the date string, which may be
                // null.
                Analytics.TrackEvent("search patient", new Dictionary<string, string> {
                    { "patientName",_vm.PatientName},
                    { "date",selectedDate}
                });

                ShowLoader();
                var patients = await SearchPatient(selectedDate);
                HideLoader();

                // Exactly one match either opens PatientsList, for a network patient, or stores
                // its PersonId in Settings and opens PatientProfile. Several matches open
                // PatientsList. A null result or zero matches shows an alert.
                if (patients != null && patients.TotalNumberOfRecords > 0)
                {
                    if (patients.TotalNumberOfRecords == 1)
                    {
                        if (patients.Results != null && patients.Results[0].IsNetworkPatient)
                        {
                            await Navigation.PushAsync(new PatientsList(_vm.PatientName, selectedDate));
                        }
                        else
                        {
                            Settings.PersonId = patients.Results.FirstOrDefault().PersonId;
                            await Navigation.PushAsync(new PatientProfile(), true);
                        }
                    }
                    else
                    {
                        await Navigation.PushAsync(new PatientsList(_vm.PatientName, selectedDate));
                    }
                }
                else
                {
                    await DisplayAlert(Settings.DisplayAlertTitle, "No Patients found matching your search criteria", "OK");
                }
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();

                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(ex, "patient dashboard", "search patient api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "dashboard", "btnsearch_clicked");
            }
        }

        private async void pendingLabResult_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LabResults(LabResultStatus.PendingReview), true);
        }
        private async void providerbook_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProviderBook(), true);
        }

        private async void PatientList_Clicked(object sender, EventArgs e)
        {
            await PatientList();
        }

        private async void goToMessages_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Messages(), true);
        }
        private async void getNotifications(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Notifications(), true);
        }

        /// <summary>
        /// A null validation string is shown as an empty message.
        /// </summary>
        private async void ShowAlert()
        {
            await DisplayAlert(
                "Please review..",
                _vm.ValidationErrorsString??"",
                "OK"
            );
        }

        /// <summary>
        /// When fetchAll is true, the name is sent as null whatever was typed. An empty name or
        /// date is also sent as null. The other two flags are fixed at false and true.
        /// </summary>
        private async Task<SearchPersonReponseViewModel> SearchPatient(string selectedDate, bool fetchAll = false)
        {
            return await App.SydavexApi.GetAssociatedPerson
                (
                    Settings.Token,
                    fetchAll,
                    false,
                    string.IsNullOrEmpty(_vm.PatientName) | fetchAll ? null : _vm.PatientName,
                    string.IsNullOrEmpty(selectedDate) ? null : selectedDate,
                    true
                );
        }

        /// <summary>
        /// Clearing SelectedItem right after a tap keeps the row from staying highlighted.
        /// </summary>
        private void lstDashboard_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            //disable the selected row color.
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Sign-out order matters. The logout message and the zeroed badge go out first. The auth
        /// and device tokens are sent for unsubscription before the settings are wiped. Only the
        /// device token is written back, so it survives sign-out while every other setting is
        /// cleared.
        /// </summary>
        private async void signout_clicked(object sender, EventArgs e)
        {
            try
            {
                if (await DisplayAlert(Settings.DisplayAlertTitle, "Are you sure you want to Sign Out?", "Yes", "No"))
                {
                    var currentApp = ((App)Application.Current);

                    MessagingCenter.Send<App>(currentApp, "UnsubscribeAndLogout");

                    DependencyService.Get<IBadgeService>().UpdateBadgeCount(0);

                    var tokenArray = new String[] { Settings.Token, Settings.DeviceToken };

                    MessagingCenter.Send<App, String[]>(currentApp, "UnsubscribeDeviceToken", tokenArray);

                    Application.Current.Properties.Clear();
                    Settings.ClearSettings();
                    Settings.DeviceToken = tokenArray[1];

                    Application.Current.MainPage = new LoginScreen();
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    {"screen", "master detail page"},
                    {"error", "sign out event"},
                };
                Crashes.TrackError(ex, attributes);
            }
        }

        /// <summary>
        /// Lists every associated patient: fetchAll ignores the typed name. The list page still
        /// receives _vm.PatientName with a null date. The loader stays up until the dialog or
        /// navigation completes. API errors are not split by status code here.
        /// </summary>
        private async Task PatientList()
        {
            try
            {
                ShowLoader();
                var patients = await SearchPatient(null, true);
                if (patients != null && patients.TotalNumberOfRecords > 0)
                {
                    await Navigation.PushAsync(new PatientsList(_vm.PatientName, null));
                }
                else
                {
                    await DisplayAlert(Settings.DisplayAlertTitle, "No Patients found.", "OK");
                }

                HideLoader();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "dashboard", "btnPatientList_clicked");
            }
        }

        /// <summary>
        /// Fetches the associated patients first. With none, an alert naming Settings.CompanyName
        /// appears.
        /// </summary>
        private async void compose_clicked(object sender, EventArgs e)
        {
            try
            {
                ShowLoader();
                List<AssociatedPatient> patients= await App.CommonService.GetAssociatedPatients();
                HideLoader();
                
                if(patients.Count > 0)
                {
                    // On iOS the modal NewMessage is wrapped in a CustomNavigationPage; elsewhere
                    // the page is pushed modally as it is.
                    if(Device.RuntimePlatform == "iOS")
                    {
                        await Navigation.PushModalAsync(new CustomNavigationPage(new NewMessage(patients)));
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new NewMessage(patients));
                    }
                }
                else
                {
                    await DisplayAlert(Settings.DisplayAlertTitle, "You don't have associated patients in " + Settings.CompanyName + " yet", "OK");
                }
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(ex, "message", "GetAssociatedPatients api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "send message clicked");
            }
        }

    }
}
