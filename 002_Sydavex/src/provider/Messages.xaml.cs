/*
 * Shows a three-tab message list (inbox, sent, archive) and lets the user page through each tab,
 * open a message, archive or unarchive it, and start a new message. One view model holds the
 * shared state: the selected tab, the tab visibility flags, a "loaded" flag and a page number per
 * tab, and the lists. OnAppearing sends the "RenderMessages" message, and the constructor's
 * subscriber reloads the selected tab from page 1 on a background task. The tab buttons fetch a
 * tab only while its loaded flag is false. Archiving and unarchiving clear the flag of the tab
 * that gains the message and send the same message again.
 */
using System;
using System.Threading.Tasks;
using Refit;
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Messages : BasePage
    {
        /// <summary>
        /// Shared by every handler on this page; it is the binding context, so the flags and lists
        /// set here drive what the tabs show.
        /// </summary>
        MessagesViewModel _vm;
        public Messages()
        {
            try
            {
                InitializeComponent();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Only on iOS does the constructor add a "Compose" toolbar item, wired to the
                    // same Send_Clicked handler.
                    ToolbarItem Send = new ToolbarItem
                    {
                        Text = "Compose",
                        Order = ToolbarItemOrder.Primary
                    };
                    Send.Clicked += Send_Clicked;
                    ToolbarItems.Add(Send);
                }

                _vm = new MessagesViewModel();
                // All three loaded flags start false, so the first tap on a tab other than the one
                // shown first fetches it.
                _vm.HasInboxScreenLoaded = false;
                _vm.HasSentScreenLoaded = false;
                _vm.HasArchiveScreenLoaded = false;
                _vm.IsRedirectingBack = false;
                _vm.IsRedirectingBackAfterArchive = false;
                _vm.IsRedirectingBackAfterReading = false;
                // Inbox is the starting tab, so the first OnAppearing shows and reloads the inbox.
                _vm.SelectedTab = MessagesType.Inbox;
                BindingContext = _vm;

                // Any Send of "RenderMessages" with an App sender reaches this subscriber, whether
                // it comes from OnAppearing, the archive handlers or elsewhere. It reloads only
                // the selected tab, from page 1.
                MessagingCenter.Subscribe<App>(this, "RenderMessages", async (sender) => 
                {
                    try
                    {
                        // The task is awaited, so its exceptions, including ApiException, reach
                        // the catch blocks below, which hide the loader on failure.
                        await Task.Run(async () => 
                        {
                            ShowLoader();
                            // If SelectedTab holds none of the three values, nothing is fetched,
                            // but the loader is still hidden afterwards.
                            if (_vm.SelectedTab == MessagesType.Inbox)
                            {
                                await GetInboxMessages();
                            }
                            else if (_vm.SelectedTab == MessagesType.Sent)
                            {
                                await GetSentMessages();
                            }
                            else if (_vm.SelectedTab == MessagesType.Archive)
                            {
                                await GetArchiveMessages();
                            }
                        });
                        // The loader is hidden only after the awaited task finishes, so it stays
                        // up while the selected tab reloads.
                        HideLoader();
                    }
                    catch (ApiException aex)
                    {
                        HideLoader();
                        int statusCode = (int)aex.StatusCode;
                        // A 401 goes to HandleAPIException; any other API status is logged and a
                        // toast is shown.
                        if (statusCode == (int)HttpStatusCodeEnums.Unauthorized) // Unathorized Response from API 
                        {
                            HandleAPIException(statusCode);
                        }
                        else
                        {
                            LogException(aex, "message", "OnAppearing event api calls");
                            ShowToast();
                        }
                    }
                    catch (Exception ex)
                    {
                        HideLoader();
                        await HandleAsyncException(ex, "message", "OnAppearing event");
                    }
                });

            }
            catch (Exception ex)
            {
                // This catch covers only setup that runs inside the constructor. The subscriber
                // runs later and handles its own errors.
                HideLoader();
                LogException(ex, "message", "OnAppearing event");
            }

        }

        protected async override void OnAppearing()
        {
            try
            {
                // The selected tab is marked as loaded because the "RenderMessages" send below
                // reloads exactly that tab. A later tap on the same tab therefore skips a second
                // fetch. Any value other than Inbox or Sent is treated as Archive here.
                if (_vm.SelectedTab == MessagesType.Inbox)
                {
                    _vm.HasInboxScreenLoaded = true;
                    // Visibility is set again from SelectedTab, so coming back from a pushed page
                    // shows the same tab that was open before.
                    _vm.IsInboxTabVisible = true;
                    _vm.IsSentTabVisible = false;
                    _vm.IsArchiveTabVisible = false;
                }
                else if (_vm.SelectedTab == MessagesType.Sent)
                {
                    _vm.HasSentScreenLoaded = true;
                    _vm.IsInboxTabVisible = false;
                    _vm.IsSentTabVisible = true;
                    _vm.IsArchiveTabVisible = false;
                }
                else
                {
                    _vm.HasArchiveScreenLoaded = true;
                    _vm.IsInboxTabVisible = false;
                    _vm.IsSentTabVisible = false;
                    _vm.IsArchiveTabVisible = true;
                }

                // When this flag is set, the archive tab is marked stale, so the next tap on it
                // fetches it even if the archive was the tab just marked loaded above.
                if (_vm.IsRedirectingBackAfterArchive)
                {
                    _vm.HasArchiveScreenLoaded = false;
                }

                // The reload runs through the subscriber on each appearance, so returning from a
                // message or from composing shows fresh data for the current tab. Errors from that
                // reload are caught inside the subscriber, not here.
                MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "RenderMessages");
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
                    LogException(aex, "message", "OnAppearing event api calls");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "OnAppearing event");
            }
        }

        async void LstSentMessages_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            try
            {
                // Without this guard the index Count - 1 below would be -1 on an empty list.
                if (_vm.SentMessageList.Count == 0)
                {
                    return;
                }
                var item = (Message)e.Item;
                // The next page is requested only when the last row scrolls into view and the list
                // holds at least as many items as the pages fetched so far. With PageSize 10 on
                // page 1, 10 items pass (10 >= 10) and page 2 is fetched. A 7-item list fails (7 <
                // 10), so paging stops because the last page came back short.
                if (item.MessageId == _vm.SentMessageList[_vm.SentMessageList.Count - 1].MessageId &&
                    _vm.SentMessageList.Count >= (_vm.SentPageNumber * _vm.PageSize))
                {
                    // The page number is raised before the fetch, since GetSentMessagesAsync reads
                    // it from the view model.
                    _vm.SentPageNumber += 1;
                    ShowLoader();
                    await _vm.GetSentMessagesAsync();
                    HideLoader();
                }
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
                    LogException(aex, "message", "sent message item appearing and paging");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "sent message item appearing and paging");
            }
        }

        /// <summary>
        /// The same last-row and full-page rule as the sent list, applied to the inbox count and
        /// InboxPageNumber.
        /// </summary>
        async void LstInboxMessages_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.InboxMessageList.Count == 0)
                {
                    return;
                }
                var item = (Message)e.Item;
                if (item.MessageId == _vm.InboxMessageList[_vm.InboxMessageList.Count - 1].MessageId &&
                    _vm.InboxMessageList.Count >= (_vm.InboxPageNumber * _vm.PageSize))
                {
                    _vm.InboxPageNumber += 1;
                    ShowLoader();
                    await _vm.GetInboxMessagesAsync();
                    HideLoader();
                }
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
                    LogException(aex, "message", "inbox message item appearing and paging");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "inbox message item appearing and paging");
            }

        }

        /// <summary>
        /// The same paging rule, applied to the archive list and ArchivePageNumber.
        /// </summary>
        async void LstArchiveMessages_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.ArchiveMessagesList.Count == 0)
                {
                    return;
                }
                var item = (Message)e.Item;
                if (item.MessageId == _vm.ArchiveMessagesList[_vm.ArchiveMessagesList.Count - 1].MessageId &&
                    _vm.ArchiveMessagesList.Count >= (_vm.ArchivePageNumber * _vm.PageSize))
                {
                    _vm.ArchivePageNumber += 1;
                    ShowLoader();
                    await _vm.GetArchiveMessagesAsync();
                    HideLoader();
                }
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
                    LogException(aex, "message", "archive message item appearing and paging");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "archive message item appearing and paging");
            }
        }

        async void LstInboxMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Message;
                ListView lv = (ListView)sender;
                // Clearing the selection keeps the tapped row from staying selected after the
                // message page is popped.
                lv.SelectedItem = null;
                if (item != null)
                {
                    // The id is converted to long for MessageView, the current tab is passed
                    // along, and a null ReadFlag is passed as false (unread).
                    await Navigation.PushAsync(new MessageView(Convert.ToInt64(item.MessageId), _vm.SelectedTab, (item.ReadFlag.HasValue ? item.ReadFlag.Value : false)));
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "messages section", "item tabbed event");
            }
        }
        /// <summary>
        /// Identical to the inbox tap handler. The tab passed on comes from _vm.SelectedTab, not
        /// from which list raised the event.
        /// </summary>
        async void LstArchiveMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Message;
                ListView lv = (ListView)sender;
                lv.SelectedItem = null;
                if (item != null)
                {
                    await Navigation.PushAsync(new MessageView(Convert.ToInt64(item.MessageId), _vm.SelectedTab, (item.ReadFlag.HasValue ? item.ReadFlag.Value : false)));
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "messages section", "item tabbed event");
            }
        }
        /// <summary>
        /// Identical to the other row tap handlers, for the sent list.
        /// </summary>
        async void LstSentMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Message;
                ListView lv = (ListView)sender;
                lv.SelectedItem = null;
                if (item != null)
                {
                    await Navigation.PushAsync(new MessageView(Convert.ToInt64(item.MessageId), _vm.SelectedTab, (item.ReadFlag.HasValue ? item.ReadFlag.Value : false)));
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "messages section", "item tabbed event");
            }
        }

        /// <summary>
        /// The card's tap recognizer takes the tap from the row, so it opens the message as the
        /// row tap does; the card's BindingContext is the row's Message.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var item = ((BindableObject)sender).BindingContext as Message;
                if (item != null)
                {
                    await Navigation.PushAsync(new MessageView(Convert.ToInt64(item.MessageId), _vm.SelectedTab, (item.ReadFlag.HasValue ? item.ReadFlag.Value : false)));
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "messages section", "item tabbed event");
            }
        }

        /// <summary>
        /// Fetches the user's associated patients first, because a new message is only composed
        /// when at least one exists. Otherwise an alert is shown instead.
        /// </summary>
        public async void Send_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                ShowLoader();
                var patientList = await App.CommonService.GetAssociatedPatients();
                // The loader is hidden before any navigation or alert, so it does not cover the
                // modal page or the dialog.
                HideLoader();

                if (patientList.Count > 0)
                {
                    // On iOS the NewMessage page is pushed inside a CustomNavigationPage, and the
                    // handler returns so it is not pushed a second time without the wrapper.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Navigation.PushModalAsync(new CustomNavigationPage(new NewMessage(patientList)));
                        return;
                    }

                    await Navigation.PushModalAsync(new NewMessage(patientList));
                }
                else
                {
                    // The alert text is built from Settings.CompanyName and titled with
                    // Settings.DisplayAlertTitle.
                    await DisplayAlert(Settings.DisplayAlertTitle, "You don't have associated patients in " + Settings.CompanyName + " yet", "OK");
                }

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
                    LogException(aex, "message", "GetAssociatedPatients api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "send message clicked");
            }
        }

        async void BtnTabInbox_Clicked(object sender, EventArgs e)
        {
            // The tab state is switched before the try, so the tab changes even when its fetch
            // fails.
            _vm.SelectedTab = MessagesType.Inbox;
            _vm.IsInboxTabVisible = true;
            _vm.IsSentTabVisible = false;
            _vm.IsArchiveTabVisible = false;
            try
            {
                // A tab is fetched only the first time it is shown, or after something clears its
                // flag. The fetch starts again from page 1.
                if (!_vm.HasInboxScreenLoaded)
                {
                    ShowLoader();
                    _vm.InboxPageNumber = 1;
                    await _vm.GetInboxMessagesAsync();
                    // The flag is set only after a successful fetch. If the call throws, it stays
                    // false and the next tap on the tab retries.
                    _vm.HasInboxScreenLoaded = true;
                    HideLoader();
                }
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
                    LogException(aex, "message", "inbox tab clicked");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "inbox tab clicked");
            }
        }

        async void BtnTabSent_Clicked(object sender, EventArgs e)
        {
            // Same pattern as the inbox tab: switch visibility first, then fetch page 1 once.
            _vm.SelectedTab = MessagesType.Sent;
            _vm.IsInboxTabVisible = false;
            _vm.IsSentTabVisible = true;
            _vm.IsArchiveTabVisible = false;
            try
            {
                if (!_vm.HasSentScreenLoaded)
                {
                    ShowLoader();
                    _vm.SentPageNumber = 1;
                    await _vm.GetSentMessagesAsync();
                    // Set only on success, so a failed sent fetch is retried on the next tap.
                    _vm.HasSentScreenLoaded = true;
                    HideLoader();
                }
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
                    LogException(aex, "message", "sent tab clicked");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "sent tab clicked");
            }

        }

        async void BtnTabArchive_Clicked(object sender, EventArgs e)
        {
            // Same pattern for the archive tab. Its flag can also be cleared by OnAppearing or by
            // ArchiveButton_Clicked, which forces a refetch here.
            _vm.SelectedTab = MessagesType.Archive;
            _vm.IsInboxTabVisible = false;
            _vm.IsSentTabVisible = false;
            _vm.IsArchiveTabVisible = true;
            try
            {
                if (!_vm.HasArchiveScreenLoaded)
                {
                    ShowLoader();
                    _vm.ArchivePageNumber = 1;
                    await _vm.GetArchiveMessagesAsync();
                    _vm.HasArchiveScreenLoaded = true;
                    HideLoader();
                }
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
                    LogException(aex, "message", "archive tab clicked");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message", "archive tab clicked");
            }

        }

        /// <summary>
        /// Runs from a context menu item whose CommandParameter carries the message id. The user
        /// must confirm before anything is sent.
        /// </summary>
        public async void ArchiveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var response = await DisplayAlert("Confirm", "Are you sure you want to archive this message?", "Archive", "Cancel");

                if (response == true)
                {
                    ShowLoader();
                    // Unboxing to long succeeds only if the parameter is a boxed long. Any other
                    // type throws InvalidCastException, which the general catch handles.
                    var selectedMessageId = (long)((MenuItem)sender).CommandParameter;
                    bool isSucess = await _vm.ArchiveMessageAsync(selectedMessageId);
                    HideLoader();
                    // When the call reports failure, nothing is refreshed and no message is shown.
                    if (isSucess)
                    {
                        // The archive tab now holds this message too, so it is fetched again
                        // when it is next shown.
                        _vm.HasArchiveScreenLoaded = false;
                        // Reloads the currently selected tab from page 1, so the archived message
                        // leaves the list on screen.
                        MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "RenderMessages");
                    }
                }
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
                    // Here non-401 API errors only show a toast; this handler does not log them.
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message-view", "ArchiveButton_Clicked event");
            }
        }

        /// <summary>
        /// Mirrors ArchiveButton_Clicked. It confirms, unboxes the long id from CommandParameter,
        /// calls UnArchiveMessageAsync, and on success marks the inbox stale and reloads the
        /// current tab.
        /// </summary>
        public async void UnArchiveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var response = await DisplayAlert("Confirm", "Are you sure you want to unarchive this message?", "Unarchive", "Cancel");

                if (response == true)
                {
                    ShowLoader();
                    // The same exact-type unboxing rule as in the archive handler applies to this
                    // CommandParameter.
                    var selectedMessageId = (long)((MenuItem)sender).CommandParameter;
                    bool isSucess = await _vm.UnArchiveMessageAsync(selectedMessageId);
                    HideLoader();
                    if (isSucess)
                    {
                        // The inbox now holds this message again, so it is fetched again when it
                        // is next shown.
                        _vm.HasInboxScreenLoaded = false;
                        // Reloads the selected tab, normally the archive, so the unarchived
                        // message leaves it.
                        MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "RenderMessages");
                    }

                }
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
                    // As in the archive handler, non-401 API errors only show a toast and are not
                    // logged.
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "message-view", "ArchiveButton_Clicked event");
            }
        }

        /// <summary>
        /// This and the two helpers below back the "RenderMessages" subscriber. Each resets its tab
        /// to page 1 before fetching, so a reload starts over rather than continuing from the last
        /// page reached by scrolling.
        /// </summary>
        async Task GetArchiveMessages()
        {
            _vm.ArchivePageNumber = 1;
            await _vm.GetArchiveMessagesAsync();
        }

        async Task GetSentMessages()
        {
            // Resetting the page number first matters because GetSentMessagesAsync reads
            // SentPageNumber from the view model.
            _vm.SentPageNumber = 1;
            await _vm.GetSentMessagesAsync();
        }

        async Task GetInboxMessages()
        {
            // The inbox counterpart: page 1, then fetch, so the paging check in
            // LstInboxMessages_ItemAppearing starts counting from one page again.
            _vm.InboxPageNumber = 1;
            await _vm.GetInboxMessagesAsync();
        }
    }
}
