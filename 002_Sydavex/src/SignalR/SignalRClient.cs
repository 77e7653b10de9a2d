/*
 * Drives the video-call signalling for the signed-in user over a SignalR hub named VideoHub. The
 * constructor builds the connection and registers one handler per server event. Each handler moves
 * to the main thread, navigates through App.TelemedicineAppSupport and shows or hides a progress
 * loader. Public methods send the user's actions to the hub, usually showing the loader first and
 * leaving a later server event to hide it. StartConnection must complete before any hub method is
 * invoked, and EndConnection closes the link.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNet.SignalR.Client;
using Sydavex.Interfaces;
using Sydavex.provider.Telemedicine;
using Sydavex.services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sydavex.SignalR
{
    public class SignalRClient
    {
        private readonly IHubProxy videoHubProxy;
        private readonly HubConnection hubConnection;
        private int? otherUserType;
        /// <summary>
        /// Only ShowLoader and HideLoader set this, and the Ready timer reads it. It is the only
        /// thing that stops that timer, so Ready keeps being sent every two seconds until
        /// HideLoader succeeds.
        /// </summary>
        private bool isLoaderVisible = false;
        public SignalRClient(string emrAccessToken)
        {
            // The user name is captured once, here, so a different signed-in user needs a new
            // client. The access token is URL-encoded before it goes into the query string.
            var queryString = new Dictionary<string, string> {
                { "email", Settings.UserName },
                { "type", "2" },
                { "accesstoken",  WebUtility.UrlEncode(emrAccessToken) }
            };
            // The hub address comes straight from AppConstants.BaseWebUrl, so a value saved in
            // Settings.WebURL has no effect on it.
            hubConnection = new HubConnection(Sydavex.Helpers.AppConstants.BaseWebUrl, queryString);
            videoHubProxy = hubConnection.CreateHubProxy("VideoHub");
            // Hub callbacks do not arrive on the UI thread, so every handler moves its navigation
            // and loader work onto the main thread.
            videoHubProxy.On<string, string, string>("startVideo", (message, username, sessionId) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.TelemedicineAppSupport.GoToVideo(new VideoCall(message, username, sessionId), false);
                    HideLoader();
                });

            });

            // On the caller's side this shows the loader and then opens the Calling screen. It
            // then starts polling Ready with the callee's username, and the polling lasts until an
            // event such as startVideo, showMessage, endVideo, closePopup or hideLoader hides the
            // loader.
            videoHubProxy.On<string, string, string>("openCallerWindow", (message, calleeUsername, calleeFullName) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        ShowLoader();
                        App.TelemedicineAppSupport.GoToVideo(new Calling(message, calleeUsername), true);
                        Ready(calleeUsername);
                    }
                    catch (Exception ex)
                    {
                      await  Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                    }
                });
            });

            // The callee's side navigates before showing the loader, then polls Ready with the
            // caller's username in the same way.
            videoHubProxy.On<string, string, string>("openCalleeWindow", (message, callerUsername, callerFullname) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    App.TelemedicineAppSupport.GoToVideo(new CallReceiving(message, callerUsername), true);
                    ShowLoader();
                    Ready(callerUsername);
                });
            });

            videoHubProxy.On<string, string>("showMessage", (message, callerUsername) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.TelemedicineAppSupport.GoToVideo(new Calling(message, callerUsername), false);
                    HideLoader();
                });

            });

            // Any exception from End or GoBack is swallowed so that HideLoader always runs. If End
            // throws, GoBack is skipped.
            videoHubProxy.On("endVideo", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        App.TelemedicineService.End();
                        App.TelemedicineAppSupport.GoBack();
                    }
                    catch { }
                    HideLoader();
                });
            });

            videoHubProxy.On("closePopup", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.TelemedicineAppSupport.GoBack();
                    HideLoader();
                });
            });

            videoHubProxy.On("hideLoader", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HideLoader();
                });
            });

            // Awaiting the alert means the loader is hidden only after the user dismisses it. A
            // failure to show the alert is ignored.
            videoHubProxy.On("showUnAuthorizedError", () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                   try
                   {
                        await App.Instance.MainPage.DisplayAlert("Error", "Unauthorized access!", "OK");
                    }
                    catch { }
                    
                    HideLoader();
                });
            });
        }


        /// <summary>
        /// Device.StartTimer repeats while the callback returns true, and the first tick comes
        /// after two seconds. For example, with the loader shown at 0 s and hidden at 5 s, Ready is
        /// sent at 2 s and 4 s, and the timer stops at 6 s. Each call starts its own timer, and all
        /// of them stop on the same flag.
        /// </summary>
        private void Ready(string calleeUsername)
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                if (isLoaderVisible)
                {
                    // Not waited for, so the UI thread never blocks on the network; a failed
                    // invoke is reported and the next tick tries again.
                    videoHubProxy.Invoke("Ready", calleeUsername).ContinueWith(task => Crashes.TrackError(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
        /// <summary>
        /// This is not moved to the main thread, so the loader and any alert run on the caller's
        /// thread. It sends the current Settings.UserName as the caller. On success the loader
        /// stays up until a server event hides it.
        /// </summary>
        public async Task CallUser(string calleeUsername, string calleeFullName)
        {
            try
            {

                ShowLoader();
                await videoHubProxy.Invoke("CallUser", calleeUsername, calleeFullName, Settings.UserName);
            }
            catch (Exception ex)
            {
                HideLoader();
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Decline, EndVideo and StartVideo return before the invoke finishes, because the work is
        /// queued on the main thread. A failure hides the loader and shows an alert; success leaves
        /// the loader for a server event to hide.
        /// </summary>
        public void Decline(string calleeUsername)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ShowLoader();
                    await videoHubProxy.Invoke("Decline", calleeUsername);
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        public void EndVideo(string calleeUsername)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ShowLoader();
                    await videoHubProxy.Invoke("EndVideo", calleeUsername);
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        public void StartVideo(string calleeUsername)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ShowLoader();
                    await videoHubProxy.Invoke("StartVideo", calleeUsername);
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        /// <summary>
        /// Unlike openCalleeWindow, this awaits a single Ready and hides the loader itself, so no
        /// polling timer is started.
        /// </summary>
        public void NotificationClick(string calleeUsername, string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ShowLoader();
                    App.TelemedicineAppSupport.GoToVideo(new CallReceiving(message, calleeUsername), true);
                    await videoHubProxy.Invoke("Ready", calleeUsername);
                    HideLoader();
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        /// <summary>
        /// Start must finish before Connect is invoked. Failures become an alert instead of an
        /// exception, so the returned Task completes either way and does not show whether the
        /// connection came up.
        /// </summary>
        public async Task StartConnection()
        {
            try
            {
                await hubConnection.Start();
                await videoHubProxy.Invoke("Connect");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// This returns at once; the Disconnect invoke and Stop run on a pool thread, and Stop runs
        /// only after Disconnect succeeds.
        /// </summary>
        public void EndConnection()
        {
            if (hubConnection.State == ConnectionState.Disconnected)
                return;
            Task.Run(async () =>
            {
                try
                {
                    await videoHubProxy.Invoke("Disconnect");
                    hubConnection.Stop();
                }
                catch (Exception ex)
                {
                    // This runs on a pool thread; the alert is shown on the main thread.
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK"));
                }
            });
        }

        /// <summary>
        /// The flag is set only after Show succeeds. If the progress service is missing or throws,
        /// the error is tracked and the flag stays false, so a Ready timer started afterwards stops
        /// at its first tick.
        /// </summary>
        private void ShowLoader()
        {
            try
            {
                DependencyService.Get<IProgressService>().Show("Loading");
                isLoaderVisible = true;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
            
        }

        /// <summary>
        /// The flag is cleared only if Hide succeeds. When Hide throws, isLoaderVisible stays true
        /// and any Ready timer keeps running.
        /// </summary>
        private void HideLoader()
        {
            try
            {
                DependencyService.Get<IProgressService>().Hide();
                isLoaderVisible = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
