using System;
using System.Collections.Generic;
using Refit;
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    /// <summary>
    /// One conversation, opened from a message row or a notification; reading it on the server
    /// marks its messages to the provider as read.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageView : BasePage
    {
        long _messageId;
        MessageByIdModel _conversation;

        /// <summary>
        /// The list passes its tab and the row's read flag, a notification the Inbox tab; the page
        /// needs only the id, as loading the conversation marks it read.
        /// </summary>
        public MessageView(long messageId, MessagesType selectedTab, bool isRead = false)
        {
            InitializeComponent();
            _messageId = messageId;
        }

        /// <summary>
        /// Loads on every appearance, so the thread shows a reply once the compose page closes.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                ShowLoader();
                _conversation = await App.SydavexApi.GetMessageById(Settings.Token, _messageId);
                BindingContext = _conversation;
                HideLoader();
            }
            catch (ApiException aex)
            {
                HideLoader();
                int statusCode = (int)aex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized) // Unathorized Response from API 
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(aex, "message-view", "GetMessageById api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message-view", "OnAppearing event");
            }
        }

        /// <summary>
        /// Replies go to the other side of the conversation, which the reply page shows locked.
        /// </summary>
        async void Reply_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (_conversation == null)
                {
                    return;
                }
                var patient = new AssociatedPatient { UserId = _conversation.ReplyToUserId, Name = _conversation.ReplyToName };
                var replyPage = new NewMessage(new List<AssociatedPatient> { patient }, patient, _messageId, _conversation.Subject);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Navigation.PushModalAsync(new CustomNavigationPage(replyPage));
                    return;
                }

                await Navigation.PushModalAsync(replyPage);
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "message-view", "reply clicked");
            }
        }
    }
}
