/*
 * Builds the signed-in root page: a menu pane with an unread-messages label and a sign-out button,
 * and a detail pane that shows the Dashboard inside a CustomNavigationPage. A MessagingCenter
 * subscription made in the constructor keeps the label current. Sign out removes that
 * subscription, tells the rest of the app through messages, clears stored state and puts the login
 * screen in place of the main page.
 */
using Sydavex.Interfaces;
using Sydavex.provider;
using Sydavex.services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// The logged-in shell on Android: the Dashboard in a navigation page as the detail, and a menu
    /// with the unread message count and sign out.
    /// </summary>
    public class BaseMasterDetailPage : MasterDetailPage
    {
        private readonly Label lblUnreadMessages = new Label();

        public BaseMasterDetailPage()
        {
            var btnSignOut = new Button { Text = "Sign out" };
            btnSignOut.Clicked += signout_clicked;

            Master = new ContentPage
            {
                Title = "Menu",
                Content = new StackLayout { Padding = 20, Children = { lblUnreadMessages, btnSignOut } }
            };
            Detail = new CustomNavigationPage(new Dashboard());

            // Dashboard sends the unread message count only on Android, for this menu.
            MessagingCenter.Subscribe<App, string>(this, "UpdateUnreadMessageBadgeText", (sender, count) =>
            {
                // Handlers can run off the main thread, so the text change is queued to it; a
                // count of "3" shows "Unread messages: 3".
                Device.BeginInvokeOnMainThread(() => lblUnreadMessages.Text = "Unread messages: " + count);
            });
        }

        private async void signout_clicked(object sender, EventArgs e)
        {
            try
            {
                // Hides the menu pane before the confirmation is shown.
                IsPresented = false;
                if (await DisplayAlert(Settings.DisplayAlertTitle, "Are you sure you want to Sign Out?", "Yes", "No"))
                {
                    var currentApp = ((App)Application.Current);

                    // Unsubscribed before the logout messages go out, so later count updates no
                    // longer reach this page.
                    MessagingCenter.Unsubscribe<App, string>(this, "UpdateUnreadMessageBadgeText");
                    MessagingCenter.Send<App>(currentApp, "UnsubscribeAndLogout");

                    DependencyService.Get<IBadgeService>().UpdateBadgeCount(0);

                    // Both tokens are read before ClearSettings runs, so the unsubscribe message
                    // still carries them.
                    var tokenArray = new String[] { Settings.Token, Settings.DeviceToken };

                    MessagingCenter.Send<App, String[]>(currentApp, "UnsubscribeDeviceToken", tokenArray);

                    Application.Current.Properties.Clear();
                    Settings.ClearSettings();
                    // The device token is written back after the clear, so it outlasts sign out
                    // and is there for the next login.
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
                // Any failure in these steps is only recorded, with the screen and event names.
                // The remaining steps are skipped and the user stays on this page.
                Crashes.TrackError(ex, attributes);
            }
        }
    }
}
