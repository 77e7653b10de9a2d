/*
 * Shows a modal page that plays a video whose URL is fetched from the Sydavex web service each
 * time the page appears. OnAppearing adds a Cancel toolbar item once, then GetVideoSource shows
 * the loader, requests the URL and either sets the player source or shows a not-found alert. A 401
 * goes to HandleAPIException; other API errors are logged with a toast. Cancel clears the source,
 * tells iOS to close its player, and pops the modal.
 */
namespace Sydavex.provider
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Sydavex.Helpers;
    using Sydavex.Models;
    using Sydavex.services;
    using Plugin.DownloadManager;
    using Plugin.DownloadManager.Abstractions;
    using Refit;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]

    /// <summary>
    /// This enables anonymous users to watch the video related to how the SydaVex works.
    /// </summary>
    public partial class LearnMore : BasePage
    {
        public LearnMore()
        {
            try
            {
                this.InitializeComponent();
                // OnAppearing treats an empty LeftToolbarItems as not yet set up, so this
                // collection must exist before the page first appears.
                LeftToolbarItems = new ObservableCollection<ToolbarItem>();
            }
            catch (Exception exception)
            {
                this.LogException(exception, "learn more", "constructor");
            }
        }

        private void VideoPlayer_FullScreenStatusChanged(object sender, bool value)
        {
            // Hides the navigation bar while the player is full screen and shows it again when it
            // leaves full screen.
            NavigationPage.SetHasNavigationBar(this, !value);
        }

        private async Task GetVideoSource()
        {
            try
            {
                this.ShowLoader();
                ISydavexWeb webclient = RestService.For<ISydavexWeb>(AppConstants.BaseWebUrl);
                var videoUrl = await webclient.GetVideoResponse(1);
                // The loader is hidden before the empty check, so it is also gone when the alert
                // shows.
                this.HideLoader();
                if (!string.IsNullOrEmpty(videoUrl))
                {
                    this.videoPlayer.Source = videoUrl;
                    return;
                }

                // An empty or null URL clears any previous source before the alert.
                this.videoPlayer.Source = string.Empty;
                await this.DisplayAlert(Settings.DisplayAlertTitle, Settings.NotFoundMessage, "Continue");
            }
            catch (ApiException ex)
            {
                this.HideLoader();
                int statusCode = (int)ex.StatusCode;
                // Only 401 reaches HandleAPIException; a 500, for example, is logged and shown as
                // a toast.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    this.HandleAPIException(statusCode);
                }
                else
                {
                    this.LogException(ex, "learn more", "GetVideoSource api call");
                    this.ShowToast();
                }
            }
            catch (Exception exception)
            {
                this.HideLoader();
                await this.HandleAsyncException(exception, "learn more", "onappearing - GetVideoSource api call");
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // On iOS the Cancel item lands in LeftToolbarItems, so later appearances skip this
                // block; elsewhere that collection stays empty and the ToolbarItems count check
                // stops a second Cancel being added.
                if (this.LeftToolbarItems.Count == 0)
                {
                    ToolbarItem cancel = new ToolbarItem
                    {
                        Text = "Cancel",
                        Priority = 1,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command((e) =>
                        {
                            this.videoPlayer.Source = string.Empty;
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                MessagingCenter.Send(App.Instance, "ClosePlayer");
                            }

                            // PopModalAsync is not awaited, so the command returns before the page
                            // is dismissed.
                            this.Navigation.PopModalAsync();
                        })
                    };

                    if (Device.RuntimePlatform != Device.iOS)
                    {
                        if (this.ToolbarItems.Count == 0)
                        {
                            this.ToolbarItems.Add(cancel);
                        }
                    }
                    else
                    {
                        this.LeftToolbarItems.Add(cancel);
                    }
                }

                // Runs on every appearance, so the URL is fetched again each time the page is
                // shown.
                await this.GetVideoSource();
            }
            catch (Exception exception)
            {
                this.HideLoader();
                await this.HandleAsyncException(exception, "learn more", "onappearing - GetVideoSource api call");
            }
        }
    }
}
