/*
 * Gives derived screens shared helpers for a loading indicator, a generic error toast, crash
 * reporting to App Center and a redirect to login. Loader and toast calls go through the platform
 * IProgressService, which is looked up from DependencyService on each call. Every helper except
 * LogException catches its own failures and reports them to Crashes instead of throwing.
 * HandleAsyncException first records the error with screen and event properties, then chooses an
 * alert or a toast based on the exception's type.
 */
using Sydavex.Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Sydavex
{
    public class BasePage : ContentPage
    {
        public ObservableCollection<ToolbarItem> LeftToolbarItems { get; set; }

        public BasePage()
        {
            // The soft-input mode is set on Application.Current, so it applies to the whole app,
            // not just this page. Each BasePage that is constructed resets it to Pan, and derived
            // constructors such as ResizeKeyboardPage's run after this one and can override it.
            if (Device.RuntimePlatform == "Android")
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
        }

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

        public void ShowToast()
        {
            try
            {
                DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task HandleAsyncException(Exception ex, string screen, string eventName)
        {
            try
            {             
                var diagnositics = new Dictionary<string, string> {
                    { "screen", screen },
                    { "error", eventName }
                };
                Crashes.TrackError(ex, diagnositics);
                // Only the exact type matches, so a subclass of HttpRequestException gets the
                // toast. The alert is awaited, so the task completes only after the user dismisses
                // it.
                if (ex.GetType() == typeof(System.Net.Http.HttpRequestException))
                {
                    await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, Sydavex.services.Settings.NoInternetConnectivity, "Continue");
                }
                else
                {
                    ShowToast();
                }
            }
            catch (Exception inner)
            {
                Crashes.TrackError(inner);
            }
        }

        public void LogException(Exception ex, string screen, string eventName)
        {            
            // There is no try/catch here, so an exception thrown while logging reaches the caller.
            var diagnositics = new Dictionary<string, string> {
                    { "screen", screen },
                    { "error", eventName }
                };
            Crashes.TrackError(ex, diagnositics);
        }

        public void HandleAPIException(int statusCode)
        {
            try
            {
                // The message is sent before MainPage is replaced, so App subscribers run first. A
                // failed cast or a handler exception skips the swap and is only tracked.
                MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "RedirectToLogin");                
                Xamarin.Forms.Application.Current.MainPage = new LoginScreen(null);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

    }
}
