/*
 * Drives the lab results screen, which shows pending and reviewed results on two tabs. The page
 * sets the filters and page counters, then calls GetPendingLabResults or GetReviewedLabResults.
 * Each of these awaits the API and then queues the list update to the main thread, where page 1
 * replaces the bound collection and later pages are appended to it. The refresh commands reset
 * their counter to 1 and reload with the current filters. The empty-state flags, list heights and
 * "Showing" texts are recalculated from each response.
 */
using Sydavex.Models;
using Sydavex.services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the lab results page: a pending and a reviewed list, each paged from 1, sharing
    /// the patient, order type and patient name filters.
    /// </summary>
    public class EhrLabResultViewModel : INotifyPropertyChanged
    {
        #region notifiers
        private string _pageTitle;
        private string _searchedPatientName;
        private string _pendingItemsFilteredText;
        private string _reviewedItemsFilteredText;
        private bool _isPendingTabVisible;
        private bool _isReviewedTabVisible;
        /// <summary>
        /// Both search bars start visible, and nothing in this class changes them.
        /// </summary>
        private bool _isPendingResultsSearchBarVisible = true;
        private bool _isReviewedResultsSearchBarVisible = true;
        private bool _noPendingLabRecord;
        private bool _noReviewedLabRecord;
        private bool _isPendingResultRefreshing;
        private bool _isReviewedResultRefreshing;
        private int _pendingItemsListHeight;
        private int _reviewedItemsListHeight;
        private List<OrderType> _orderTypes;
        /// <summary>
        /// Both lists start as empty collections, not null, so a call for page 2 or later before
        /// any page 1 still has a collection to append to.
        /// </summary>
        private ObservableCollection<EhrLabRecordListViewModel> _pendingLabResults = new ObservableCollection<EhrLabRecordListViewModel>();
        private ObservableCollection<EhrLabRecordListViewModel> _reviewedLabResults = new ObservableCollection<EhrLabRecordListViewModel>();

        public EhrLabResultViewModel()
        {
        }

        /// <summary>
        /// When set, both lists hold only this patient's results.
        /// </summary>
        public Guid? PersonId { get; set; }

        /// <summary>
        /// Null lists every order type.
        /// </summary>
        public int? OrderTypeId { get; set; }

        public string FilterType { get; set; }

        /// <summary>
        /// 0 all, 1 inpatient, 2 outpatient; sent with every list call.
        /// </summary>
        public short InPatientStatus { get; set; }

        public bool IsRedirectingBack { get; set; }

        public bool IsSelectedTabConstructorCall { get; set; }

        /// <summary>
        /// These flags are only stored here; the page sets and reads them to decide when to reload.
        /// </summary>
        public bool HasPendingScreenLoaded { get; set; }

        public bool HasReviewedScreenLoaded { get; set; }

        /// <summary>
        /// The page number of the list to request. Only the refresh commands in this class change
        /// it, and they set it to 1.
        /// </summary>
        public int PendingItemPageNumber { get; set; }

        public int ReviewedItemPageNumber { get; set; }

        /// <summary>
        /// Both tabs use the one page size from Settings, so a change there affects both lists.
        /// </summary>
        public int PendingItemPageSize
        {
            get { return Settings.PageSize; }
        }

        public int ReviewedItemPageSize
        {
            get { return Settings.PageSize; }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set { _pageTitle = value; OnPropertyChanged("PageTitle"); }
        }

        public string SearchedPatientName
        {
            get { return _searchedPatientName; }
            set { _searchedPatientName = value; OnPropertyChanged("SearchedPatientName"); }
        }

        public string PendingItemsFilteredText
        {
            get { return _pendingItemsFilteredText; }
            set { _pendingItemsFilteredText = value; OnPropertyChanged("PendingItemsFilteredText"); }
        }

        public string ReviewedItemsFilteredText
        {
            get { return _reviewedItemsFilteredText; }
            set { _reviewedItemsFilteredText = value; OnPropertyChanged("ReviewedItemsFilteredText"); }
        }

        public bool IsPendingTabVisible
        {
            get { return _isPendingTabVisible; }
            set { _isPendingTabVisible = value; OnPropertyChanged("IsPendingTabVisible"); }
        }

        public bool IsReviewedTabVisible
        {
            get { return _isReviewedTabVisible; }
            set { _isReviewedTabVisible = value; OnPropertyChanged("IsReviewedTabVisible"); }
        }

        public bool IsPendingResultsSearchBarVisible
        {
            get { return _isPendingResultsSearchBarVisible; }
            set { _isPendingResultsSearchBarVisible = value; OnPropertyChanged("IsPendingResultsSearchBarVisible"); }
        }

        public bool IsReviewedResultsSearchBarVisible
        {
            get { return _isReviewedResultsSearchBarVisible; }
            set { _isReviewedResultsSearchBarVisible = value; OnPropertyChanged("IsReviewedResultsSearchBarVisible"); }
        }

        public bool NoPendingLabRecord
        {
            get { return _noPendingLabRecord; }
            set { _noPendingLabRecord = value; OnPropertyChanged("NoPendingLabRecord"); }
        }

        public bool NoReviewedLabRecord
        {
            get { return _noReviewedLabRecord; }
            set { _noReviewedLabRecord = value; OnPropertyChanged("NoReviewedLabRecord"); }
        }

        public bool IsPendingResultRefreshing
        {
            get { return _isPendingResultRefreshing; }
            set { _isPendingResultRefreshing = value; OnPropertyChanged("IsPendingResultRefreshing"); }
        }

        public bool IsReviewedResultRefreshing
        {
            get { return _isReviewedResultRefreshing; }
            set { _isReviewedResultRefreshing = value; OnPropertyChanged("IsReviewedResultRefreshing"); }
        }

        public int PendingItemsListHeight
        {
            get { return _pendingItemsListHeight; }
            set { _pendingItemsListHeight = value; OnPropertyChanged("PendingItemsListHeight"); }
        }

        public int ReviewedItemsListHeight
        {
            get { return _reviewedItemsListHeight; }
            set { _reviewedItemsListHeight = value; OnPropertyChanged("ReviewedItemsListHeight"); }
        }

        public List<OrderType> OrderTypes
        {
            get { return _orderTypes; }
            set { _orderTypes = value; OnPropertyChanged("OrderTypes"); }
        }

        public ObservableCollection<EhrLabRecordListViewModel> PendingLabResults
        {
            get { return _pendingLabResults; }
            set { _pendingLabResults = value; OnPropertyChanged("PendingLabResults"); }
        }

        public ObservableCollection<EhrLabRecordListViewModel> ReviewedLabResults
        {
            get { return _reviewedLabResults; }
            set { _reviewedLabResults = value; OnPropertyChanged("ReviewedLabResults"); }
        }

        /// <summary>
        /// Page 1 restarts the list and later pages append to it. API errors reach the caller.
        /// </summary>
        public async Task GetPendingLabResults(int page, int pageSize, Guid? personId, int? orderTypeId, string keyword)
        {
            // An empty or null keyword is sent as null. InPatientStatus is read when the call
            // runs, while the other filters arrive as arguments. The returned task finishes once
            // the update below is queued, not after it has run, so code after an await of this
            // method may still see the old list.
            var response = await App.SydavexApi.GetPendingLabResults(Settings.Token, personId, orderTypeId,
                !string.IsNullOrEmpty(keyword) ? keyword : null, page, pageSize, 1, InPatientStatus);
            // The page calls this off the main thread, so the bound list changes are queued to it.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Example: page 1 with 20 results builds a new collection of 20 and assigns it.
                // Page 2 with 20 more adds them to that same collection, which then holds 40, and
                // assigning it again raises PendingLabResults.
                var list = page == 1 ? new ObservableCollection<EhrLabRecordListViewModel>() : PendingLabResults;
                foreach (var item in response.Results)
                {
                    list.Add(item);
                }
                PendingLabResults = list;
                // Calculated from the whole list, so an empty later page does not set it while
                // earlier rows remain.
                NoPendingLabRecord = list.Count == 0;
                // The height is set to -1 only when there are rows; an empty result leaves the
                // previous height as it was.
                if (list.Count > 0)
                    PendingItemsListHeight = -1;
                // Uses the server's total, not the number of rows loaded: with 57 matches and 20
                // loaded, the text reads "Showing: 57 Records".
                PendingItemsFilteredText = "Showing: " + response.TotalNumberOfRecords.ToString() + " Records";
            });
        }

        /// <summary>
        /// Works like GetPendingLabResults but writes the reviewed list, flag, height and text; the
        /// paging and empty-list rules are the same.
        /// </summary>
        public async Task GetReviewedLabResults(int page, int pageSize, Guid? personId, int? orderTypeId, string keyword)
        {
            var response = await App.SydavexApi.GetReviewedLabResults(Settings.Token, personId, orderTypeId,
                !string.IsNullOrEmpty(keyword) ? keyword : null, page, pageSize, 2, InPatientStatus);
            Device.BeginInvokeOnMainThread(() =>
            {
                var list = page == 1 ? new ObservableCollection<EhrLabRecordListViewModel>() : ReviewedLabResults;
                foreach (var item in response.Results)
                {
                    list.Add(item);
                }
                ReviewedLabResults = list;
                NoReviewedLabRecord = list.Count == 0;
                if (list.Count > 0)
                    ReviewedItemsListHeight = -1;
                ReviewedItemsFilteredText = "Showing: " + response.TotalNumberOfRecords.ToString() + " Records";
            });
        }

        /// <summary>
        /// Pull to refresh reloads page 1 with the current filters; errors only end the spinner.
        /// </summary>
        public ICommand RefeshPendingLabResults
        {
            get
            {
                // The getter builds a new Command on each read. All of them share this view
                // model's filters and counters.
                return new Command(async () =>
                {
                    try
                    {
                        IsPendingResultRefreshing = true;
                        // Setting the counter to 1 makes the list be replaced rather than appended
                        // to.
                        PendingItemPageNumber = 1;
                        await GetPendingLabResults(PendingItemPageNumber, PendingItemPageSize, PersonId, OrderTypeId, SearchedPatientName);
                    }
                    catch (Exception)
                    {
                    }
                    // Reached after success and after a swallowed error, so a failed load also
                    // turns the spinner off.
                    IsPendingResultRefreshing = false;
                });
            }
        }

        public ICommand RefeshReviewedLabResults
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Same steps as the pending refresh, using the reviewed counter, list and
                        // spinner.
                        IsReviewedResultRefreshing = true;
                        ReviewedItemPageNumber = 1;
                        await GetReviewedLabResults(ReviewedItemPageNumber, ReviewedItemPageSize, PersonId, OrderTypeId, SearchedPatientName);
                    }
                    catch (Exception)
                    {
                    }
                    IsReviewedResultRefreshing = false;
                });
            }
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

    /// <summary>
    /// The lab result detail page's XAML context; the page replaces it with itself.
    /// </summary>
    public class EhrLabResultDetailViewModel
    {
    }
}
