/*
 * Keeps three separate message lists (inbox, sent and archive), each with its own page number,
 * empty flag and load method. Beside them are plain flags the page uses to remember which tab is
 * shown and what it was doing before it navigated away. Every load follows one path: set the
 * list's page number, then call its Get...Async method. That method fetches from the API and hands
 * the response to ShowPage, which builds or extends the collection on the main thread and writes
 * it back through a callback for that list. The three refresh commands share the Refresh wrapper,
 * which only drives IsRefreshing around the load.
 */
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model for the Messages page: the inbox, sent and archive lists, each paged on its own,
    /// and the tab state the page keeps across appearances.
    /// </summary>
    public class MessagesViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// Null until the first inbox load; ShowPage treats a null list as a new one, so the first
        /// load starts a list whatever page number it uses.
        /// </summary>
        private ObservableCollection<Message> _inboxMessageList;

        private ObservableCollection<Message> _sentMessageList;

        private ObservableCollection<Message> _archiveMessagesList;

        /// <summary>
        /// The three visibility flags are stored separately, and nothing here keeps exactly one of
        /// them true, so switching tabs means setting all three.
        /// </summary>
        private bool _isInboxTabVisible;

        private bool _isSentTabVisible;

        private bool _isArchiveTabVisible;

        /// <summary>
        /// The empty-state flags are written only by the ShowPage callbacks, once a load has
        /// finished.
        /// </summary>
        private bool _noInboxRecord;

        private bool _noSendRecord;

        private bool _noArchiveRecord;

        private bool _isRefreshing;

        public MessagesViewModel()
        {
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so changing them never updates the view
        /// by itself.
        /// </summary>
        public bool HasInboxScreenLoaded { get; set; }

        public bool HasSentScreenLoaded { get; set; }

        public bool HasArchiveScreenLoaded { get; set; }

        public bool IsRedirectingBack { get; set; }

        public bool IsRedirectingBackAfterArchive { get; set; }

        public bool IsRedirectingBackAfterReading { get; set; }

        /// <summary>
        /// Nothing in this class links SelectedTab to the Is...TabVisible flags; changing one
        /// leaves the others as they were.
        /// </summary>
        public MessagesType SelectedTab { get; set; }

        /// <summary>
        /// The page numbers start at 0, the int default. A load with 0 is not page 1, so if that
        /// list already has rows, the new rows are appended to them.
        /// </summary>
        public int InboxPageNumber { get; set; }

        public int SentPageNumber { get; set; }

        public int ArchivePageNumber { get; set; }

        /// <summary>
        /// Read on every request, so a change to Settings.PageSize applies to the next load of any
        /// list.
        /// </summary>
        public int PageSize
        {
            get
            {
                return Settings.PageSize;
            }
        }

        public ObservableCollection<Message> InboxMessageList
        {
            get
            {
                return this._inboxMessageList;
            }
            set
            {
                // When ShowPage appends, it passes the same instance back, so this notification
                // still fires, after the items were already added.
                this._inboxMessageList = value;
                OnPropertyChanged("InboxMessageList");
            }
        }

        public ObservableCollection<Message> SentMessageList
        {
            get
            {
                return this._sentMessageList;
            }
            set
            {
                this._sentMessageList = value;
                OnPropertyChanged("SentMessageList");
            }
        }

        public ObservableCollection<Message> ArchiveMessagesList
        {
            get
            {
                return this._archiveMessagesList;
            }
            set
            {
                this._archiveMessagesList = value;
                OnPropertyChanged("ArchiveMessagesList");
            }
        }

        public bool IsInboxTabVisible
        {
            get
            {
                return this._isInboxTabVisible;
            }
            set
            {
                this._isInboxTabVisible = value;
                OnPropertyChanged("IsInboxTabVisible");
            }
        }

        public bool IsSentTabVisible
        {
            get
            {
                return this._isSentTabVisible;
            }
            set
            {
                this._isSentTabVisible = value;
                OnPropertyChanged("IsSentTabVisible");
            }
        }

        public bool IsArchiveTabVisible
        {
            get
            {
                return this._isArchiveTabVisible;
            }
            set
            {
                this._isArchiveTabVisible = value;
                OnPropertyChanged("IsArchiveTabVisible");
            }
        }

        public bool NoInboxRecord
        {
            get
            {
                return this._noInboxRecord;
            }
            set
            {
                this._noInboxRecord = value;
                OnPropertyChanged("NoInboxRecord");
            }
        }

        public bool NoSendRecord
        {
            get
            {
                return this._noSendRecord;
            }
            set
            {
                this._noSendRecord = value;
                OnPropertyChanged("NoSendRecord");
            }
        }

        public bool NoArchiveRecord
        {
            get
            {
                return this._noArchiveRecord;
            }
            set
            {
                this._noArchiveRecord = value;
                OnPropertyChanged("NoArchiveRecord");
            }
        }

        /// <summary>
        /// One flag for all three lists, so refreshing any tab shows the spinner on every view
        /// bound to it.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return this._isRefreshing;
            }
            set
            {
                this._isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Each list reads its own page number; page 1 restarts the list and other pages append.
        /// API errors reach the caller.
        /// </summary>
        public async Task GetInboxMessagesAsync()
        {
            // Awaited before ShowPage is queued, so an API failure throws here and leaves the list
            // untouched.
            var response = await App.SydavexApi.GetInboxMessage(Settings.Token, InboxPageNumber, PageSize);
            // The callback stores the list and sets the empty flag from the final count. For
            // example, page 1 with 0 rows sets NoInboxRecord to true, while page 3 with 0 rows
            // keeps it false if earlier pages had rows.
            ShowPage(response, InboxPageNumber, InboxMessageList, (list) => { InboxMessageList = list; NoInboxRecord = list.Count == 0; });
        }

        public async Task GetSentMessagesAsync()
        {
            // Same path as the inbox, using the sent list's page number and NoSendRecord.
            var response = await App.SydavexApi.GetSentMessage(Settings.Token, SentPageNumber, PageSize);
            ShowPage(response, SentPageNumber, SentMessageList, (list) => { SentMessageList = list; NoSendRecord = list.Count == 0; });
        }

        public async Task GetArchiveMessagesAsync()
        {
            // Same path again, using the archive list's page number and flag.
            var response = await App.SydavexApi.GetArchiveMessage(Settings.Token, ArchivePageNumber, PageSize);
            ShowPage(response, ArchivePageNumber, ArchiveMessagesList, (list) => { ArchiveMessagesList = list; NoArchiveRecord = list.Count == 0; });
        }

        /// <summary>
        /// The page loads lists from a background task, so the rows change on the main thread and
        /// the method can return before they show.
        /// </summary>
        private void ShowPage(MessagesModel response, int page, ObservableCollection<Message> current, Action<ObservableCollection<Message>> show)
        {
            // Because the update is posted to the main thread, NoInboxRecord read right after
            // awaiting GetInboxMessagesAsync can still hold its previous value.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Page 2 and later reuse the current collection, so their rows are added in place.
                // Rows are not checked against those already present, so loading the same page
                // twice adds its rows twice.
                var list = (page == 1 || current == null) ? new ObservableCollection<Message>() : current;
                // A null response or null Results still reaches show, so page 1 with no data ends
                // with an empty list and the empty flag set.
                if (response?.Results != null)
                {
                    foreach (var item in response.Results)
                    {
                        list.Add(item);
                    }
                }
                // show also runs on the main thread, so the property setters raise PropertyChanged
                // there.
                show(list);
            });
        }

        public async Task<bool> ArchiveMessageAsync(long messageId)
        {
            // Returns the API's own result and leaves the lists unchanged; updating them after
            // archiving is up to the caller.
            return await App.SydavexApi.ArchiveMessage(Settings.Token, messageId);
        }

        public async Task<bool> UnArchiveMessageAsync(long messageId)
        {
            return await App.SydavexApi.UnArchiveMessage(Settings.Token, messageId);
        }

        public ICommand RefreshInboxMessages
        {
            get
            {
                // Each command sets its list's page number to 1 before loading, so a refresh
                // replaces that list instead of appending to it.
                return new Command(async () => await Refresh(() => { InboxPageNumber = 1; return GetInboxMessagesAsync(); }));
            }
        }

        public ICommand RefreshSentMessages
        {
            get
            {
                return new Command(async () => await Refresh(() => { SentPageNumber = 1; return GetSentMessagesAsync(); }));
            }
        }

        public ICommand RefreshArchiveMessages
        {
            get
            {
                return new Command(async () => await Refresh(() => { ArchivePageNumber = 1; return GetArchiveMessagesAsync(); }));
            }
        }

        /// <summary>
        /// A pull to refresh reloads page 1; errors are swallowed and the indicator always clears.
        /// </summary>
        private async Task Refresh(Func<Task> load)
        {
            try
            {
                IsRefreshing = true;
                // Errors thrown while load is awaited are caught. An error inside ShowPage's
                // queued callback is not caught here, because that callback runs after load has
                // returned.
                await load();
            }
            catch (Exception)
            {
            }
            // Cleared as soon as load returns, which can be before ShowPage's queued update has
            // shown the rows.
            this.IsRefreshing = false;
        }
        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region functions

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
