/*
 * Standalone content page, not derived from BasePage, that carries its own copies of the loader,
 * toast, error-reporting and login-redirect helpers. Unlike BasePage, it leaves the Android
 * soft-input mode alone, so whatever mode the last constructed page set stays in effect.
 * LogAPIException only records the error and has no try/catch. HandleAsyncException records the
 * error, then shows an alert or a toast.
 */
using Sydavex.Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sydavex
{
    public class TabDetailPage : ContentPage
    {
        /// <summary>
        /// Not assigned here, so it stays null until a caller sets it.
        /// </summary>
        public ObservableCollection<ToolbarItem> LeftToolbarItems { get; set; }

        public TabDetailPage()
        {            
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
                // Failures here are only tracked, so a toast that cannot be shown still lets the
                // calling handler finish normally.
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
                // This is an exact-type check, so a subclass of HttpRequestException gets the
                // generic toast instead of the connectivity alert.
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

        public void LogAPIException(Exception ex, string screen, string eventName)
        {           
            var diagnositics = new Dictionary<string, string> {
                    { "screen", screen },
                    { "error", eventName }
                };
            // There is no try/catch, so an exception from TrackError itself reaches the caller.
            Crashes.TrackError(ex, diagnositics);
        }

        public void HandleAPIException(int statusCode)
        {
            try
            {
                // The cast to App throws if Application.Current is some other type. That error and
                // any subscriber error are caught and tracked, and MainPage is then left
                // unchanged.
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
