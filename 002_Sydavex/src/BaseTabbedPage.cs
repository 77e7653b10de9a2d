/*
 * Tabbed counterpart of BasePage, built on a top-tab page, with the same loader, toast,
 * crash-reporting and login-redirect helpers plus two more error entry points. HandleSyncException
 * records an error with screen and event properties and then shows the generic toast.
 * LogAPIException only records the error. HandleAsyncException records the error, then shows a
 * no-connectivity alert for HttpRequestException and the toast otherwise. Each helper wraps its
 * work in try/catch and sends its own failures to Crashes, so none of them throws to the caller.
 */
using Sydavex.Interfaces;
using Microsoft.AppCenter.Crashes;
using Naxam.Controls.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sydavex
{
    public class BaseTabbedPage : TopTabbedPage
    {
        /// <summary>
        /// The progress service is looked up on every call, and any exception from resolving or
        /// calling it is tracked rather than thrown.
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
                // Only the exact type matches, so derived exceptions get the toast. This alert is
                // dismissed with "Ok", and the returned task finishes when the user closes it.
                if (ex.GetType() == typeof(System.Net.Http.HttpRequestException))
                {
                    await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, Sydavex.services.Settings.NoInternetConnectivity, "Ok");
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

        /// <summary>
        /// Unlike the async variant, this one never distinguishes network errors; every recorded
        /// exception leads to the same toast.
        /// </summary>
        public void HandleSyncException(Exception ex, string screen, string eventName)
        {
            try
            {
                var diagnositics = new Dictionary<string, string> {
                    { "screen", screen },
                    { "error", eventName }
                };
                Crashes.TrackError(ex, diagnositics);
                ShowToast();
            }
            catch (Exception inner)
            {
                Crashes.TrackError(inner);
            }
        }

        /// <summary>
        /// Records the error without any message to the user, leaving the UI to the caller.
        /// </summary>
        public void LogAPIException(Exception ex, string screen, string eventName)
        {
            try
            {               
                var diagnositics = new Dictionary<string, string> {
                    { "screen", screen },
                    { "error", eventName }
                };
                Crashes.TrackError(ex, diagnositics);
            }
            catch (Exception inner)
            {
                Crashes.TrackError(inner);
            }
        }

        public void HandleAPIException(int statusCode)
        {
            try
            {
                // Notifies subscribers registered for the App sender, then replaces the root page
                // with a new LoginScreen, which drops the tabbed navigation. A failure in either
                // step is only tracked.
                MessagingCenter.Send((App)Application.Current, "RedirectToLogin");
                Application.Current.MainPage = new LoginScreen(null);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
