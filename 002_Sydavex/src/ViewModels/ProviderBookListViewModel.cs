/*
 * Backs a paged, searchable list of providers. GetProviderBookList fetches one page, either for
 * all providers or, when PersonId is set, through the by-patient call. It merges new entries into
 * LocalProviderBookList without duplicate ProviderIds, publishes that as ProviderBookList and
 * updates the record-count text. The refresh command and the search command both restart at page
 * 1: the refresh uses the bound SearchText, while the search uses the text passed as its
 * parameter. NoProviderBookListRecord and ProviderBookListHeight let the view switch between the
 * list and an empty state.
 */
using GalaSoft.MvvmLight.Messaging;
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using SydaVex.Telemedicine;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    public class ProviderBookListViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// ProviderBookList is what views bind to, and LocalProviderBookList is the working
        /// collection merged page by page. After a non-empty result both refer to the same
        /// instance.
        /// </summary>
        private ObservableCollection<ProviderBookListResponse> _providerBookListResults;

        private bool _isProviderBookListRefreshing;

        private string _searchText;

        /// <summary>
        /// Caches the command, so SearchProviderBookListResultCommand returns the same instance on
        /// every read.
        /// </summary>
        private ICommand _searchProviderBookListResultCommand;

        private string _providerBookListFilteredText;

        private int _providerBookListHeight;

        private bool _hasProviderBookListScreenLoaded;

        private bool _isRedirectingBack;

        private int _providerBookListPageNumber;

        private bool _noProviderBookListRecord;

        private ObservableCollection<ProviderBookListResponse> _localProviderBookListResults;

        /// <summary>
        /// IsSearching and IsProviderBookListSearchBarVisible start true, and the other bool flags
        /// start false.
        /// </summary>
        private bool _isSearching { get; set; } = true;

        private bool _isProviderBookListSearchBarVisible { get; set; } = true;

        public ProviderBookListViewModel()
        {
        }

        /// <summary>
        /// When this is null, GetProviderBookList calls the general list API. When it has a value,
        /// it calls the by-patient API with this id.
        /// </summary>
        private Guid? _personId { get; set; }

        private string _pageTitle { get; set; }

        public Guid? PersonId
        {
            get
            {
                return this._personId;
            }
            set
            {
                this._personId = value;
                OnPropertyChanged("PersonId");
            }
        }

        public int ProviderBookListHeight
        {
            get
            {
                return this._providerBookListHeight;
            }
            set
            {
                this._providerBookListHeight = value;
                OnPropertyChanged("ProviderBookListHeight");
            }
        }

        public int ProviderBookListPageNumber
        {
            get
            {
                return this._providerBookListPageNumber;
            }
            set
            {
                this._providerBookListPageNumber = value;
                OnPropertyChanged("ProviderBookListPageNumber");
            }
        }

        /// <summary>
        /// Read from Settings.PageSize on every access and never notified.
        /// </summary>
        public int ProviderBookListPageSize
        {
            get
            {
                return Settings.PageSize;
            }
        }

        public string PageTitle
        {
            get
            {
                return this._pageTitle;
            }
            set
            {
                this._pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        public string ProviderBookListFilteredText
        {
            get
            {
                return this._providerBookListFilteredText;
            }
            set
            {
                this._providerBookListFilteredText = value;
                OnPropertyChanged("ProviderBookListFilteredText");
            }
        }

        public string SearchText
        {
            get
            {
                return this._searchText;
            }
            set
            {
                this._searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public bool IsProviderBookListRefreshing
        {
            get
            {
                return this._isProviderBookListRefreshing;
            }
            set
            {
                this._isProviderBookListRefreshing = value;
                this.OnPropertyChanged("IsProviderBookListRefreshing");
            }
        }

        public bool IsProviderBookListSearchBarVisible
        {
            get
            {
                return this._isProviderBookListSearchBarVisible;
            }
            set
            {
                this._isProviderBookListSearchBarVisible = value;
                OnPropertyChanged("IsProviderBookListSearchBarVisible");
            }
        }

        public ObservableCollection<ProviderBookListResponse> ProviderBookList
        {
            get
            {
                return this._providerBookListResults;
            }
            set
            {
                this._providerBookListResults = value;
                this.OnPropertyChanged("ProviderBookList");
            }
        }

        public ObservableCollection<ProviderBookListResponse> LocalProviderBookList
        {
            get
            {
                return this._localProviderBookListResults;
            }
            set
            {
                this._localProviderBookListResults = value;
                this.OnPropertyChanged("LocalProviderBookList");
            }
        }

        public bool HasProviderBookListScreenLoaded
        {
            get
            {
                return this._hasProviderBookListScreenLoaded;
            }
            set
            {
                this._hasProviderBookListScreenLoaded = value;
                this.OnPropertyChanged("HasProviderBookListScreenLoaded");
            }
        }

        public bool IsRedirectingBack
        {
            get
            {
                return this._isRedirectingBack;
            }
            set
            {
                this._isRedirectingBack = value;
                this.OnPropertyChanged("IsRedirectingBack");
            }
        }

        public bool NoProviderBookListRecord
        {
            get
            {
                return this._noProviderBookListRecord;
            }
            set
            {
                this._noProviderBookListRecord = value;
                this.OnPropertyChanged("NoProviderBookListRecord");
            }
        }

        public bool IsSearching
        {
            get
            {
                return this._isSearching;
            }
            set
            {
                this._isSearching = value;
                this.OnPropertyChanged("IsSearching");
            }
        }

        /// <summary>
        /// Example with pageSize 20: page 1 returning 20 providers rebuilds the list. Page 2
        /// returning 20, three of whose ProviderIds are already present, adds 17. A page past the
        /// end that returns none while entries are shown leaves the list and height unchanged, but
        /// the count text is still rewritten.
        /// </summary>
        public async Task GetProviderBookList(int page, int pageSize, string keyword = null)
        {
            NoProviderBookListRecord = false;
            var api = App.SydavexApi;
            ProviderBookListResponseModel response = null;
            // PersonId decides which endpoint serves the page. Both endpoints get the same
            // keyword, page and page size, and an empty keyword is sent as null.
            if (!PersonId.HasValue)
            {
                response = await api.GetProviderBookList(Settings.Token, !string.IsNullOrEmpty(keyword) ? keyword : null, page, pageSize);
            }
            else
            {
                response = await api.GetProviderBookListByPatient(Settings.Token, PersonId.Value, !string.IsNullOrEmpty(keyword) ? keyword : null, page, pageSize);
            }

            // Page 1 discards earlier results. Other pages append to the collection built since
            // the last page-1 call.
            if (page == 1)
            {
                LocalProviderBookList = new ObservableCollection<ProviderBookListResponse>();
            }

            if (response.Results.Count > 0)
            {
                // Collection updates are posted to the UI thread, since the bound collection
                // notifies the view of each Add.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var item in response.Results)
                    {
                        // Skips any provider whose ProviderId is already in the list, so
                        // overlapping pages do not repeat rows.
                        if (LocalProviderBookList.Count(x => x.ProviderId == item.ProviderId) == 0)
                        {
                            LocalProviderBookList.Add(item);
                        }
                    }
                    ProviderBookList = LocalProviderBookList;
                });
                // Set to -1 whenever a page brings results, in place of the fixed empty-state
                // heights below.
                ProviderBookListHeight = -1;
            }
            else if (response.Results.Count == 0 && LocalProviderBookList.Count == 0)
            {
                // The empty state is entered only when nothing is held since the last reset. An
                // empty later page that follows loaded rows skips this branch.
                NoProviderBookListRecord = true;
                // Both collections are replaced by separate empty instances, so they no longer
                // share one object until the next non-empty page.
                ProviderBookList = new ObservableCollection<ProviderBookListResponse>();
                LocalProviderBookList = new ObservableCollection<ProviderBookListResponse>();
                // Android tablets get 40, and every other platform and idiom gets 35.
                if (Device.RuntimePlatform == "Android" && Device.Idiom == TargetIdiom.Tablet)
                {
                    ProviderBookListHeight = 40;
                }
                else
                {
                    ProviderBookListHeight = 35;
                }
            }
            // Runs for every response and uses the server's total, not the number of rows held, so
            // the count shown can be larger than the list.
            CreateProviderBookListItemsFilteredText(response.TotalNumberOfRecords);
        }

        public void CreateProviderBookListItemsFilteredText(long count)
        {
            // Example: a total of 57 gives "Showing: 57 Records".
            ProviderBookListFilteredText = "Showing: " + count.ToString() + " Records";
        }

        public ICommand RefeshProviderBookList
        {
            get
            {
                // A new Command is created on each read of this property, unlike the cached search
                // command. It repeats the current SearchText from page 1.
                return new Command(async () =>
                {
                    try
                    {
                        IsProviderBookListRefreshing = true;
                        ProviderBookListPageNumber = 1;
                        await GetProviderBookList(ProviderBookListPageNumber, ProviderBookListPageSize, SearchText);
                    }
                    catch (Exception ex)
                    {
                        // Every exception is reported without extra properties and followed by a
                        // generic toast. None is rethrown.
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    }
                    // This runs on success and after any reported exception, so the refresh
                    // indicator always clears.
                    this.IsProviderBookListRefreshing = false;
                });
            }

        }

        public ICommand SearchProviderBookListResultCommand
        {
            get
            {
                // Created on first read and then reused. The search text comes from the command
                // parameter, not from SearchText, so a search does not depend on the bound text.
                // Otherwise it mirrors the refresh command, including clearing the indicator after
                // success or after a reported exception.
                return _searchProviderBookListResultCommand ?? (_searchProviderBookListResultCommand = new Command<string>(async (text) =>
                 {
                     try
                     {
                         IsProviderBookListRefreshing = true;
                         ProviderBookListPageNumber = 1;
                         await GetProviderBookList(ProviderBookListPageNumber, ProviderBookListPageSize, text);
                     }
                     catch (Exception ex)
                     {
                         Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                         DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                     }
                     this.IsProviderBookListRefreshing = false;
                 }));
            }
        }
        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region functions

        /// <summary>
        /// CallerMemberName supplies the name when it is omitted, but the setters pass names
        /// explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
