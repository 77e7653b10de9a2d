using System;
using Sydavex.ViewModels;
using Xamarin.Forms;
using Sydavex.Models;

using XLabs.Platform.Services;
using XLabs.Platform.Device;
using XLabs.Ioc;


using Plugin.Connectivity;
using XLabs.Platform.Services.IO;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Sydavex.Interfaces;

namespace Sydavex.provider
{
    public partial class Messages : BasePage
    {
        MessagesViewModel viewModel;
        public Messages()
        {
            InitializeComponent();

            // The page keeps this instance in a field and all handlers use it, so it replaces the
            // view model that the XAML creates. The bindings and the handlers must point at the
            // same object.
            BindingContext = viewModel = new MessagesViewModel();
        }

        /// <summary>
        /// Index 0 is Inbox, 1 is Sent and any other value counts as Archive. Each tab has its own
        /// set of three header buttons, so all nine buttons are set.
        /// </summary>
        private void UpdateTabs(int index)
        {
            if (index == 0)
            {
                btnTabInboxI.FontSize = btnTabSentS.FontSize = btnTabArchiveA.FontSize
                 = btnTabInboxS.FontSize = btnTabSentA.FontSize = btnTabArchiveS.FontSize
                 = btnTabInboxA.FontSize = btnTabSentI.FontSize = btnTabArchiveI.FontSize = 10.0;
            }
            else if (index == 1)
            {
                btnTabSentI.FontSize = btnTabInboxA.FontSize = btnTabArchiveS.FontSize
                 = btnTabSentS.FontSize = btnTabInboxS.FontSize = btnTabArchiveA.FontSize
                 = btnTabArchiveI.FontSize = btnTabInboxI.FontSize = btnTabSentA.FontSize = 10.0;
            }
            else
            {
                btnTabArchiveI.FontSize = btnTabSentA.FontSize = btnTabInboxS.FontSize
                 = btnTabArchiveS.FontSize = btnTabSentS.FontSize = btnTabInboxA.FontSize
                 = btnTabInboxI.FontSize = btnTabSentI.FontSize = btnTabArchiveA.FontSize = 10.0;
            }
        }

        private void BtnTabInbox_Clicked(object sender, EventArgs e)
        {
            // Tapping the tab that is already open does nothing, so it does not refresh again or
            // reset the list height.
            if (viewModel.SelectedIndex != 0)
            {
                viewModel.SelectedIndex = 0;
                // The view model changes the selected index first, then refreshes. The visibility
                // bindings can then switch panels before the new rows arrive.
                viewModel.RefreshInboxMessages.Execute(null);
                btnTabInboxI.FontSize = btnTabSentS.FontSize = btnTabArchiveA.FontSize
                = btnTabInboxS.FontSize = btnTabSentA.FontSize = btnTabArchiveS.FontSize
                = btnTabInboxA.FontSize = btnTabSentI.FontSize = btnTabArchiveI.FontSize = 10.0;
                lstInboxMessages.HeightRequest = 0; //force fill the remain vertical space
            }
        }

        private void BtnTabSent_Clicked(object sender, EventArgs e)
        {
            if (viewModel.SelectedIndex != 1)
            {
                viewModel.SelectedIndex = 1;
                viewModel.RefreshSentMessages.Execute(null);
                btnTabSentI.FontSize = btnTabInboxA.FontSize = btnTabArchiveS.FontSize
                = btnTabSentS.FontSize = btnTabInboxS.FontSize = btnTabArchiveA.FontSize
                = btnTabArchiveI.FontSize = btnTabInboxI.FontSize = btnTabSentA.FontSize = 10.0;
                lstSentMessages.HeightRequest = 0; //force fill the remain vertical space
            }
        }

        private void BtnTabArchive_Clicked(object sender, EventArgs e)
        {
            if (viewModel.SelectedIndex != 2)
            {
                viewModel.SelectedIndex = 2;
                viewModel.RefreshArchiveMessages.Execute(null);
                btnTabArchiveI.FontSize = btnTabSentA.FontSize = btnTabInboxS.FontSize
                = btnTabArchiveS.FontSize = btnTabSentS.FontSize = btnTabInboxA.FontSize
                = btnTabInboxI.FontSize = btnTabSentI.FontSize = btnTabArchiveA.FontSize = 10.0;
                lstArchiveMessages.HeightRequest = 0; //force fill the remain vertical space

            }
        }

        void Send_Clicked(object sender, EventArgs e)
        {

            // The form gets the view model's save command, so saving a message goes through this
            // view model. The second argument is null for a new message.
            Navigation.PushAsync(new MessageDetails(viewModel.SaveMessageCommand, null));
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Every time the page appears, it goes back to the Inbox tab, even after returning
            // from the message form.
            viewModel.SelectedIndex = 0;
            UpdateTabs(0);

            // A null list means the tab was never loaded. Once a list exists, coming back to the
            // page does not load it again; only pull-to-refresh or a tab switch reloads it.
            if (viewModel.InboxMessageList == null && viewModel.LoadInboxMessagesCommand.CanExecute(null))
            {
                viewModel.LoadInboxMessagesCommand.Execute(null);
            }

            if (viewModel.SentMessageList == null && viewModel.LoadSentMessagesCommand.CanExecute(null))
            {
                viewModel.LoadSentMessagesCommand.Execute(null);
            }

            if (viewModel.ArchiveMessagesList == null && viewModel.LoadArchiveMessagesCommand.CanExecute(null))
            {
                viewModel.LoadArchiveMessagesCommand.Execute(null);
            }
        }

        void LstInboxMessages_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            // The list rows must be Message objects; any other item type throws here.
            var message = (Message)e.Item;

            if (viewModel.InboxMessageList != null && message != null)
            {

                // Only the row whose Id matches the last loaded row asks for more. Scrolling back
                // over earlier rows does not load more.
                if (viewModel.InboxMessageList[viewModel.InboxMessageList.Count - 1].Id == message.Id)
                {

                    // CanExecute lets the view model block overlapping or finished page loads.
                    // When the last row appears more than once, this stops duplicate requests.
                    if (viewModel.LoadMoreInboxMessages.CanExecute(e.Item))
                    {
                        viewModel.LoadMoreInboxMessages.Execute(e.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the selection removes the highlight, and the same row can be tapped again.
        /// </summary>
        void LstInboxMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void LstSentMessages_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var message = (Message)e.Item;

            if (viewModel.SentMessageList != null && message != null)
            {

                if (viewModel.SentMessageList[viewModel.SentMessageList.Count - 1].Id == message.Id)
                {

                    if (viewModel.LoadMoreSentMessages.CanExecute(e.Item))
                    {
                        viewModel.LoadMoreSentMessages.Execute(e.Item);
                    }
                }
            }
        }

        void LstSentMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void LstArchiveMessages_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var message = (Message)e.Item;

            if (viewModel.ArchiveMessagesList != null && message != null)
            {

                if (viewModel.ArchiveMessagesList[viewModel.ArchiveMessagesList.Count - 1].Id == message.Id)
                {

                    if (viewModel.LoadMoreArchiveMessages.CanExecute(e.Item))
                    {
                        viewModel.LoadMoreArchiveMessages.Execute(e.Item);
                    }
                }
            }
        }

        void LstArchiveMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
