/*
 * Sets up the Xamarin.Forms application. It holds app-wide singletons: the current App, a
 * CommonService, Refit API clients built on first use and a view-model locator. It also starts App
 * Center and picks the first page from the stored login token. OnStart starts crash reporting,
 * then OnAppStart clears old MessagingCenter subscriptions and registers handlers for device
 * tokens, logout, notification counts and opened notifications, most of which push their work onto
 * Task.Run. OnSleep and OnResume track AppInForeground and stop or restart the SignalR connection,
 * and OnIncomingPayload turns a push payload into messages those handlers pick up.
 */
using CommonServiceLocator;
using Sydavex.Helpers;
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.Services;
using Sydavex.SignalR;
using Sydavex.ViewModels;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using SydaVex.Telemedicine;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sydavex
{
    public partial class App : Application
    {
        /// <summary>
        /// Set by the constructor; Instance returns it, and OnIncomingPayload uses it as the sender
        /// of its messages.
        /// </summary>
        private static App _instance;
        private static CommonService _commonService;
        public static SignalRClient SignalRClient;
        /// <summary>
        /// Null until OnSleep, OnResume or the non-navigating start path assigns it; the
        /// MarkNotificationAsRead handler skips its API call while it is still null.
        /// </summary>
        public static bool? AppInForeground;
        /// <summary>
        /// Copied from the constructor argument. OnAppStart reads it to choose between the start
        /// path that wipes settings and the path that forces logout when no token is stored.
        /// </summary>
        public bool navigating;
        private static ViewModelLocator _locator;

        private static ISydavexApi _sydavexApi;
        private static ISydavexAuthApi _sydavexAuthApi;

        public static ITelemedicineService TelemedicineService { get; set; }
        public static ITelemedicineAppSupport TelemedicineAppSupport { get; set; }

        public static bool IsiOSNotchPhone
        {
            get; set;
        }

        /// <summary>
        /// _instance is assigned before InitializeComponent, so anything reading App.Instance while
        /// the XAML loads gets this object. Each construction replaces the shared CommonService.
        /// </summary>
        public App(bool shallNavigate)
        {
            _instance = this;
            _commonService = new CommonService();
            navigating = shallNavigate;

            InitializeComponent();
        }

        public static App Instance
        {
            get
            {
                return _instance;
            }
        }

        public static CommonService CommonService
        {
            get
            {
                return _commonService;
            }
        }

        public static ViewModelLocator Locator
        {
            get
            {
                // Built on first read and reused afterwards.
                return _locator ?? (_locator = new ViewModelLocator());
            }
        }

        public static ISydavexAuthApi SydavexAuthApi
        {
            get
            {
                // The auth client uses the host root, while SydavexApi uses the versioned api
                // path.
                return _sydavexAuthApi ?? (_sydavexAuthApi = RestService.For<ISydavexAuthApi>(AppConstants.BaseAPILoginUrl));
            }
        }

        public static ISydavexApi SydavexApi
        {
            get
            {
                // Created once, on first read, against AppConstants.BaseAPIUrl, the same address
                // OnAppStart copies into Settings.ApiUrl.
                return _sydavexApi ?? (_sydavexApi = RestService.For<ISydavexApi>(AppConstants.BaseAPIUrl));
            }
        }

        protected override void OnStart()
        {

            // App Center is started before OnAppStart, so the Crashes.TrackError calls in
            // OnAppStart's catch blocks report through a running SDK.
            AppCenter.Start("ios={ios-app-secret};" + "uwp={uwp-app-secret};" + "android={android-app-secret}", typeof(Analytics), typeof(Crashes));
	        AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            OnAppStart();
            // The app icon badge is reset to zero on every start.
            DependencyService.Get<IBadgeService>().UpdateBadgeCount(0);
        }

        protected override void OnSleep()
        {
            // Marks the app as backgrounded before ending the SignalR connection. Any exception
            // from EndConnection is swallowed, so suspending never fails here.
            AppInForeground = false;
            try
            {
                SignalRClient.EndConnection();
            }
            catch { }
        }

        /// <summary>
        /// This is async void because it overrides a lifecycle hook. The loader stays visible while
        /// the SignalR connection restarts. Because the catch swallows failures, HideLoader at the
        /// end runs whether or not the connection came back.
        /// </summary>
        protected override async void OnResume()
        {
            ShowLoader();
            AppInForeground = true;
            try
            {
                // Handle when your app resumes
                await SignalRClient.StartConnection();
            }
            catch { }
            HideLoader();
        }

        private void OnAppStart()
        {
            try
            {
                // Removing earlier subscriptions first keeps a repeated OnAppStart on the same App
                // from registering handlers twice; otherwise MessagingCenter would call both
                // copies of each.
                UnsubscribeMessages();
                UnsubscribeAndLogout();

                // Kept equal to the SydavexApi base address.
                Settings.ApiUrl = AppConstants.BaseAPIUrl;
                Settings.WebURL = AppConstants.BaseWebUrl;

                var app = (App)Current;

                // Each handler below that uses Task.Run returns to the sender at once and runs its
                // work on the thread pool without being awaited.
                MessagingCenter.Subscribe<App>(this, "UnsubscribeMessages", (sender) =>
                {
                    Task.Run(() =>
                    {
                        UnsubscribeMessages();
                    });
                });

                MessagingCenter.Subscribe<App>(this, "UnsubscribeAndLogout", (sender) =>
                {
                    Task.Run(() =>
                    {
                        UnsubscribeAndLogout();
                    });
                });

                MessagingCenter.Subscribe<App>(this, "ForceLogout", (sender) =>
                {
                    Task.Run(() =>
                    {
                        DeviceTokenManagerService.ForceLogout();
                    });
                });

                MessagingCenter.Subscribe<App, string>(this, "DeviceToken", (sender, token) =>
                {
                    // The token is stored synchronously before the background call starts, so
                    // subscribeToken reads the new value.
                    Settings.DeviceToken = token;
                    Task.Run(async () =>
                    {
                        await DeviceTokenManagerService.subscribeToken();
                    });
                });

                MessagingCenter.Subscribe<App, Exception>(this, "LogException", (sender, ex) =>
                 {
                     // Every exception sent as LogException is tagged with the same fixed screen
                     // and error properties, whatever part of the app sent it.
                     Dictionary<string, string> eventProperties = new Dictionary<string, string>
                     {
                            {"screen", "App xaml"},
                            {"error", "on showing and hiding loader and toaster notification"}
                     };

                     Crashes.TrackError(ex, eventProperties);
                 });

                MessagingCenter.Subscribe<App>(this, "RedirectToLogin", (sender) =>
                {
                    Task.Run(() =>
                    {
                        DeviceTokenManagerService.RedirectToLogin();
                    });
                });

                MessagingCenter.Subscribe<App, string[]>(this, "UnsubscribeDeviceToken", (sender, values) =>
                {
                    Task.Run(async () =>
                    {
                        await DeviceTokenManagerService.UnSubscribeToken(values);
                    });
                });

                MessagingCenter.Subscribe<App>(this, "UnreadNotificationCount", (sender) =>
                {
                    Task.Run(async () =>
                    {
                        await DeviceTokenManagerService.GetUnreadNotificationCount();
                    });
                });

                MessagingCenter.Subscribe<App, long>(this, "MarkNotificationAsRead", (sender, notificationId) =>
                {
                    // Marking a notification as read needs both a known foreground state and a
                    // stored login token. On success, UpdateBadge is sent so badge subscribers
                    // refresh. Any failure of the API call is dropped.
                    if (AppInForeground.HasValue && !string.IsNullOrEmpty(Settings.Token))
                    {
                        Task.Run(async () =>
                        {
                            try
                            {
                                await SydavexApi.MarkNotificationAsRead(Settings.Token, notificationId);

                                MessagingCenter.Send<App>((App)Application.Current, "UpdateBadge");
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                });

                // Only acts when no login token is stored. With a token, it does nothing and
                // leaves the payload to whatever handles OpenNotification.
                MessagingCenter.Subscribe<App, string>((App)Application.Current, "OpenAnonymousNotification", (sender, data) =>
                {
                    try
                    {
                        if (string.IsNullOrEmpty(Settings.Token))
                        {
                            // open login screen
                            if (!string.IsNullOrEmpty(data))
                            {
                                var payload = JsonConvert.DeserializeObject<NotificationDetail>(data);
                                // For example, a payload whose notificationTypeId equals
                                // TelemedicineCall or TelemedicineMissedCall and whose
                                // calleeUserFullName is "X" opens LoginScreen with "You have
                                // missed call from X". Any other type, a null type or empty data
                                // falls through to a plain LoginScreen.
                                if (payload.notificationTypeId != null &&
                                    (payload.notificationTypeId == (int)NotificationTypes.TelemedicineCall || payload.notificationTypeId == (int)NotificationTypes.TelemedicineMissedCall))
                                {
                                    Current.MainPage = new LoginScreen("You have missed call from " + payload.calleeUserFullName);
                                    return;
                                }
                            }
                            Current.MainPage = new LoginScreen();
                        }
                    }
                    catch (Exception ex)
                    {
                        // If deserializing the payload or building the page throws, the user gets
                        // a toast and the error is sent to App Center; no page change happens.
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                        Dictionary<string, string> eventProperties = new Dictionary<string, string>
                        {
                            {"screen", "master page"},
                            {"error", "ScheduleReminderPopup call"}
                        };
                        Crashes.TrackError(ex, eventProperties);
                    }
                });

                // On a cold start, foreground is set and all application properties and settings
                // are wiped except the device token, which is read before the clear and written
                // back after. The page is then chosen from whatever Settings.Token holds after
                // ClearSettings.
                if (!navigating)
                {
                    AppInForeground = true;

                    //stores latest device token
                    var values = new string[] { Settings.Token, Settings.DeviceToken };
                    // clear all settings
                    Current.Properties.Clear();
                    Settings.ClearSettings();
                    Settings.DeviceToken = values[1];
                    
                    if (!string.IsNullOrEmpty(Settings.Token))
                    {
                        MainPage = new BaseMasterDetailPage();
                    }
                    else
                    {
                        MainPage = new LoginScreen();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(Settings.Token))
                    {
                        // With no token, ForceLogout is sent and its handler runs
                        // DeviceTokenManagerService.ForceLogout on the thread pool, while the
                        // login page is shown right away.
                        MessagingCenter.Send<App>(app, "ForceLogout");
                        MainPage = new LoginScreen();
                    }
                    else if(!string.IsNullOrEmpty(Settings.Token))
                    {
                        MainPage = new BaseMasterDetailPage();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup, from a subscription or from building a page, is
                // reported to App Center. The app keeps running with whatever MainPage was set
                // before the failure.
                Dictionary<string, string> eventProperties = new Dictionary<string, string>
                {
                    {"screen", "App"},
                    {"error", "OnAppStart event"}
                };

                Crashes.TrackError(ex, eventProperties);
            }
        }

        /// <summary>
        /// Takes the raw notification payload and, when known, its id. A null message is ignored.
        /// Otherwise both open messages are sent; OpenAnonymousNotification only acts when logged
        /// out. Marking as read needs an id and then still passes through the handler's foreground
        /// and token checks. Any exception is swallowed so a bad payload cannot break the caller.
        /// </summary>
        public void OnIncomingPayload(string message, long? notificationId)
        {
            try
            {
                if (message == null)
                {
                    return;
                }

                // open notification saved in application properties
                MessagingCenter.Send<App, string>(Instance, "OpenAnonymousNotification", message);

                // open notification when logged in
                MessagingCenter.Send<App, string>(Instance, "OpenNotification", message);

                // mark notification as opened/read
                if (notificationId != null)
                {
                    MessagingCenter.Send<App, long>(Instance, "MarkNotificationAsRead", notificationId.Value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unsubscribes this App from screen-refresh, badge and notification messages, and from
        /// most of the handlers OnAppStart registers, including the token and logout ones.
        /// </summary>
        private void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<App>(this, "ShowPushNotificationPopup");
            MessagingCenter.Unsubscribe<App>(this, "UnsubscribeAndLogout");
            MessagingCenter.Unsubscribe<App>(this, "RenderHome");
            MessagingCenter.Unsubscribe<App>(this, "RefreshHomeScreen");
            MessagingCenter.Unsubscribe<App, string>(this, "OpenNotification");
            MessagingCenter.Unsubscribe<App>(this, "UpdateBadge");
            MessagingCenter.Unsubscribe<App, string>(this, "MessageBadgeCount");

            MessagingCenter.Unsubscribe<App>(this, "RefreshHealthPlanListScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshProceduresScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshMedicationsScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshMeasurementsScreen");

            MessagingCenter.Unsubscribe<App>(this, "RenderMessages");
            MessagingCenter.Unsubscribe<App>(this, "RefreshInboxMessageScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshSentMessageScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshArchiveMessageScreen");

            MessagingCenter.Unsubscribe<App>(this, "RenderNotification");

            MessagingCenter.Unsubscribe<App>(this, "ScheduleReminderPopup");
            MessagingCenter.Unsubscribe<App>(this, "ForceLogout");
            MessagingCenter.Unsubscribe<App>(this, "StopAutoLogOutTimer");

            MessagingCenter.Unsubscribe<App, string>(this, "DeviceToken");
            MessagingCenter.Unsubscribe<App, Exception>(this, "LogException");
            MessagingCenter.Unsubscribe<App>(this, "RedirectToLogin");
            MessagingCenter.Unsubscribe<App, string[]>(this, "UnsubscribeDeviceToken");

            MessagingCenter.Unsubscribe<App>(this, "UnreadNotificationCount");
            MessagingCenter.Unsubscribe<App, long>(this, "MarkNotificationAsRead");

            MessagingCenter.Unsubscribe<App>(this, "RefreshArchiveMessageScreen");
            MessagingCenter.Unsubscribe<App>(this, "RenderLabResults");
            MessagingCenter.Unsubscribe<App>(this, "RenderSelectedTabLabResults");
            MessagingCenter.Unsubscribe<App>(this, "RenderPersonDetailLabResults");
        }

        /// <summary>
        /// Unlike UnsubscribeMessages, this keeps the UnsubscribeAndLogout, ForceLogout,
        /// DeviceToken, LogException, UnsubscribeDeviceToken, UnreadNotificationCount and
        /// MarkNotificationAsRead subscriptions, so token and logout handling still works after it
        /// runs.
        /// </summary>
        private void UnsubscribeAndLogout()
        {
            MessagingCenter.Unsubscribe<App>(this, "ShowPushNotificationPopup");
            MessagingCenter.Unsubscribe<App>(this, "RenderHome");
            MessagingCenter.Unsubscribe<App>(this, "RefreshHomeScreen");
            MessagingCenter.Unsubscribe<App, string>(this, "OpenNotification");
            MessagingCenter.Unsubscribe<App>(this, "UpdateBadge");
            MessagingCenter.Unsubscribe<App, string>(this, "MessageBadgeCount");

            MessagingCenter.Unsubscribe<App>(this, "RefreshHealthPlanListScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshProceduresScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshMedicationsScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshMeasurementsScreen");

            MessagingCenter.Unsubscribe<App>(this, "RenderMessages");
            MessagingCenter.Unsubscribe<App>(this, "RefreshInboxMessageScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshSentMessageScreen");
            MessagingCenter.Unsubscribe<App>(this, "RefreshArchiveMessageScreen");

            MessagingCenter.Unsubscribe<App>(this, "RenderNotification");

            MessagingCenter.Unsubscribe<App>(this, "ScheduleReminderPopup");
            MessagingCenter.Unsubscribe<App>(this, "StopAutoLogOutTimer");
            MessagingCenter.Unsubscribe<App>(this, "RedirectToLogin");

            MessagingCenter.Unsubscribe<App>(this, "RefreshArchiveMessageScreen");
            MessagingCenter.Unsubscribe<App>(this, "RenderLabResults");
            MessagingCenter.Unsubscribe<App>(this, "RenderSelectedTabLabResults");
            MessagingCenter.Unsubscribe<App>(this, "RenderPersonDetailLabResults");
        }

        /// <summary>
        /// Show and Hide go through the platform IProgressService. A failure is only reported to
        /// App Center, so callers such as OnResume never see an exception.
        /// </summary>
        public void ShowLoader()
        {
            try
            {
                DependencyService.Get<IProgressService>().Show("Loading");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void HideLoader()
        {
            try
            {
                DependencyService.Get<IProgressService>().Hide();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
