/*
 * Runs the sign-in page of the provider app, binding it to App.Locator.SignInViewModel and
 * installing that view model's sign-in and alert commands before it becomes the BindingContext.
 * Taps on the forgot-password, sign-up and learn-more labels each open a modal page. Sign-in
 * checks connectivity, posts form-encoded credentials to the auth API and branches on the returned
 * user type and verification state. Only a userType of "2" with a Confirmed state saves tokens to
 * Settings and replaces the main page with a platform-specific shell; every other outcome leaves
 * the user on this page with an alert. Failures are reported to App Center Crashes with screen and
 * stage tags.
 */
using GalaSoft.MvvmLight.Command;
using Sydavex.Helpers;
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.provider;
using Sydavex.services;
using Microsoft.AppCenter.Crashes;
using Naxam.Controls.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Refit;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace Sydavex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginScreen : BasePage
    {
        public EventHandler CloseButtonEventHandler { get; set; }
        public string TextInputResult { get; set; }
        /// <summary>
        /// Holds the optional constructor message until the page appears and shows it as an alert.
        /// </summary>
        private string _message { get; set; }

        /// <summary>
        /// A null or empty message means no alert is shown when the page appears.
        /// </summary>
        public LoginScreen(string message = null)
        {
            try
            {
                // Must run first, because the labels and the button used below are created from
                // the XAML here.
                InitializeComponent();

                // Register forgot password tapped event
                var lblForgotPasswordGesture = new TapGestureRecognizer();
                lblForgotPasswordGesture.Tapped += (s, e) => {
                    OnForgotPasswordTapped();
                };
                lblForgotPassword.GestureRecognizers.Add(lblForgotPasswordGesture);

                // Register signup tapped event
                var lblSignUpGestureRecognizer = new TapGestureRecognizer();
                lblSignUpGestureRecognizer.Tapped += (s, e) => {
                    OnSignUpTapped();
                };
                lblSignUp.GestureRecognizers.Add(lblSignUpGestureRecognizer);

                // Register learn more tapped event
                var lblLearnMoreGestureRecognizer = new TapGestureRecognizer();
                lblLearnMoreGestureRecognizer.Tapped += (s, e) => {
                    OnLearnMoreTapped();
                };
                lblLearnMore.GestureRecognizers.Add(lblLearnMoreGestureRecognizer);

                //Register Event
                App.Locator.SignInViewModel.ShowAlertCommand = new RelayCommand(ShowAlert);
                // Both commands are set before the view model becomes the BindingContext, so the
                // bound controls call this page's handlers.
                App.Locator.SignInViewModel.SignInCommand = new RelayCommand(btnUserLogin_Clicked);
                BindingContext = App.Locator.SignInViewModel;

                // Initializing View Values
                App.Locator.SignInViewModel.VersionCode = DependencyService.Get<IInfoService>().AppVersionCode;
                App.Locator.SignInViewModel.Version = DependencyService.Get<IInfoService>().AppVersionName;
                // For example, a Version of "1.2" and a VersionCode of "15" give "Version 1.2
                // (15)".
                App.Locator.SignInViewModel.VersionText = string.Format("Version {0} ({1})", App.Locator.SignInViewModel.Version, App.Locator.SignInViewModel.VersionCode);
                App.Locator.SignInViewModel.IsBusy = false;

                // Unsubscribe from any messages like Loggedin user session has been expired.
                MessagingCenter.Send<App>(((App)Application.Current), "UnsubscribeAndLogout");

                _message = message;
            }
            catch (Exception ex)
            {
                // These tags identify the screen and the stage in the crash report, so constructor
                // failures can be told apart from sign-in failures.
                var errorAttribs = new Dictionary<string, string>
                {
                    {"screen","login" },
                    {"error","constructor"}
                };
                Crashes.TrackError(ex, errorAttribs);

                DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
            }
        }

        protected override async void OnAppearing()
        {
            // The permission request is not awaited, so the page keeps loading while the system
            // prompts run.
            CrossPermissions.Current.RequestPermissionsAsync(Permission.Microphone, Permission.Camera);

            if (!string.IsNullOrEmpty(_message))
            {
                // The alert is awaited before the message is cleared, so the page waits for the
                // user to dismiss it.
                await DisplayAlert(Settings.CompanyName, _message, "Ok");
                // Shown once: returning from a modal page does not show it again.
                _message = null;
            }

            try
            {
                // Any exception from closing the SignalR connection is ignored, so the rest of
                // OnAppearing still runs.
                App.SignalRClient.EndConnection();
            }
            catch { }
            base.OnAppearing();

            // A non-zero bottom safe-area inset marks a notched iPhone, and this is recomputed on
            // every appearance.
            App.IsiOSNotchPhone = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>()).Bottom != 0;
        }

        /// <summary>
        /// Runs when the bound SignInCommand fires. It leaves the app on this page unless the
        /// account is a confirmed provider.
        /// </summary>
        private async void btnUserLogin_Clicked()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var app = ((App)Application.Current);
                // Clears any earlier session before a new token is requested.
                MessagingCenter.Send<App>(app, "UnsubscribeAndLogout");
                App.Locator.SignInViewModel.IsBusy = true;

                // Disable Sign in button
                btnUserLogin.IsEnabled = false;

                try
                {
                    // Getting API Url
                    if (string.IsNullOrEmpty(Settings.ApiUrl))
                    {
                        // Falls back to the built-in API and web URLs only when no API URL is
                        // stored yet.
                        Settings.ApiUrl = Helpers.AppConstants.BaseAPIUrl;
                        Settings.WebURL = Helpers.AppConstants.BaseWebUrl;
                    }

                    // Show Loading
                    DependencyService.Get<IProgressService>().Show("Loading");

                    var userName = App.Locator.SignInViewModel.Email;
                    var password = App.Locator.SignInViewModel.Password;

                    // Call Login API
                    var result = await App.SydavexAuthApi.Login("username=" + Uri.EscapeDataString(userName ?? string.Empty) + "&password=" + Uri.EscapeDataString(password ?? string.Empty) + "&grant_type=password");

                    // Hide Loading
                    DependencyService.Get<IProgressService>().Hide();

                    // A missing or empty access token is treated as bad credentials and goes to
                    // the else branch.
                    if (!string.IsNullOrEmpty(result?.access_token))
                    {
                        App.Locator.SignInViewModel.IsBusy = false;

                        // Any userType other than "2" gets the patient-app message, and nothing is
                        // saved.
                        if (result?.userType != "2")
                        {
                            await this.DisplayAlert(Settings.DisplayAlertTitle, "This is the " + Settings.CompanyName + " provider App.\nIf you a patient, please download the " + Settings.CompanyName + " App from App Store", "Continue");
                        }
                        else if (Convert.ToInt32(result.userVerification) == (int)UserVerificationState.EmailPending)
                        {
                            await this.DisplayAlert(Settings.DisplayAlertTitle, "Please verify your email before you continue", "Continue");
                        }
                        else if (Convert.ToInt32(result.userVerification) == (int)UserVerificationState.AccountDisabled)
                        {
                            await this.DisplayAlert(Settings.DisplayAlertTitle, "Your Account has been disabled.\nPlease contact support at " + Settings.SupportEmail + ".", "Continue");
                        }
                        else if (Convert.ToInt32(result.userVerification) == (int)UserVerificationState.IdentityPending)
                        {
                            await this.DisplayAlert(Settings.DisplayAlertTitle, "Your account is not approved yet.\nPlease contact " + Settings.SupportEmail + " for more information", "Continue");
                        }
                        else if (Convert.ToInt32(result.userVerification) == (int)UserVerificationState.Confirmed)
                        {
                            // The token is stored with the "Bearer " scheme prefix, while the
                            // refresh token is stored as returned.
                            Settings.Token = "Bearer " + result.access_token;
                            Settings.RefreshToken = result.refresh_token;
                            Settings.UserName = result.userName;
                            Settings.PersonId = result.personId;
                            Settings.RememberMe = App.Locator.SignInViewModel.RememberMe;

                            // Sends the stored device token to subscribers now that a session
                            // exists.
                            MessagingCenter.Send<App, string>(app, "DeviceToken", Settings.DeviceToken);

                            // Clears the credentials from the view model, so a later LoginScreen
                            // bound to it starts with empty fields.
                            App.Locator.SignInViewModel.Email = string.Empty;
                            App.Locator.SignInViewModel.Password = string.Empty;

                            // Android gets the master-detail shell; every other platform gets the
                            // tab page.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                Application.Current.MainPage = new BaseMasterDetailPage();
                            }
                            else
                            {
                                Application.Current.MainPage = new TabPage();
                            }

                            // Runs after the main page is replaced, so the service starts with the
                            // new session's settings already stored.
                            App.TelemedicineService.Init();
                        }
                    }
                    else
                    {
                        App.Locator.SignInViewModel.IsBusy = false;
                        await this.DisplayAlert(Settings.DisplayAlertTitle, "User Name or Password Invalid", "Ok");
                    }

                }
                catch (ApiException ex)
                {
                    // The Hide call after the awaited login is skipped when the call throws, so
                    // the progress indicator is hidden here instead.
                    DependencyService.Get<IProgressService>().Hide();

                    var errorAttribs = new Dictionary<string, string>
                    {
                        {"screen","login" },
                        {"error","btnUserLogin_Clicked event"}
                    };

                    Crashes.TrackError(ex, errorAttribs);

                    App.Locator.SignInViewModel.IsBusy = false;

                    // Reads the server's error body; when parsing gives null or no description,
                    // the generic message is shown.
                    var errorInfo = Error.Parse(ex.Content);
                    await this.DisplayAlert(Settings.DisplayAlertTitle, errorInfo?.error_description ?? "An error has occured.Please try again later.", "Ok");

                }
                catch (Exception ex)
                {
                    // Same cleanup as the API error path, but a non-API failure is shown only as a
                    // toast.
                    DependencyService.Get<IProgressService>().Hide();
                    var errorAttribs = new Dictionary<string, string>
                    {
                        {"screen","login" },
                        {"error","btnUserLogin_Clicked event"}
                    };

                    Crashes.TrackError(ex, errorAttribs);
                    App.Locator.SignInViewModel.IsBusy = false;

                    DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                }
                finally
                {
                    // Enable Login button
                    btnUserLogin.IsEnabled = true;
                }
            }
            else
            {
                // When offline, no request is made, and the busy flag and the button are left
                // unchanged.
                await this.DisplayAlert(Settings.DisplayAlertTitle, "Please check your internet connectivity", "Continue");
            }
        }

        private async void ShowAlert()
        {
            try
            {
                // A null validation string shows an empty alert instead of failing.
                await DisplayAlert(Settings.DisplayAlertTitle, App.Locator.SignInViewModel.ValidationErrorsString ?? "", "OK");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Maps the checkbox state onto RememberMe, which is copied to Settings only on a confirmed
        /// sign-in.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Stays null when the Android checkbox reports no value, which is treated as
                // unchecked below.
                bool? isChecked = null;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Android uses a different checkbox type, whose Checked value can be null. If
                    // the cast does not match the sender, the catch reports the error and
                    // RememberMe is left unchanged.
                    var chkSender = (Checkbox)sender;
                    if (chkSender.Checked != null)
                    {
                        isChecked = chkSender.Checked.Value;
                    }
                }
                else
                {
                    var chkSender = (CheckBox)sender;
                    isChecked = chkSender.Checked;
                }


                // Both null and false set RememberMe to false.
                if (isChecked.HasValue && isChecked.Value)
                {
                    App.Locator.SignInViewModel.RememberMe = true;
                }
                else
                {
                    App.Locator.SignInViewModel.RememberMe = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnForgotPasswordTapped()
        {
            try
            {
                // Each of the three tap handlers opens its page modally inside a
                // CustomNavigationPage; a failure is only reported, and the user stays on this
                // page.
                await Navigation.PushModalAsync(new CustomNavigationPage(new RecoverPassword()));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnSignUpTapped()
        {
            try
            {
                await Navigation.PushModalAsync(new CustomNavigationPage(new Signup()));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnLearnMoreTapped()
        {
            try
            {
                await Navigation.PushModalAsync(new CustomNavigationPage(new LearnMore()));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
