/*
 * Loads the medical records a patient shared, one server page at a time, into a bound collection
 * and keeps the empty-state and refresh flags in step with it. GetSharedMedicalRecords is the
 * single load path. The pull-to-refresh command resets Page to 1 and calls it with PersonId, while
 * callers that want later pages pass a larger page number themselves. PersonId must be set before
 * either path runs, because every request sends it.
 */
using Microsoft.AppCenter.Crashes;
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model for the paged list of the medical records a patient shared with the provider.
    /// </summary>
    public class MedicalRecordViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// Starts as an empty collection, so the list binding never sees null before the first
        /// load.
        /// </summary>
        private ObservableCollection<MedicalRecord> _sharedMedicalRecordsList = new ObservableCollection<MedicalRecord>();
        private bool _isRefreshing;
        private bool _noRecordFound;
        private bool _loadScreen;
        /// <summary>
        /// Zero until something sets it; the refresh command sets it to 1 before loading.
        /// </summary>
        private int _page;

        /// <summary>
        /// Raises no notification, and RefreshList passes it straight into the request, so it has
        /// to be assigned before a refresh.
        /// </summary>
        public Guid PersonId { get; set; }

        public bool LoadScreen
        {
            get { return _loadScreen; }
            set { _loadScreen = value; OnPropertyChanged("LoadScreen"); }
        }

        public int Page
        {
            get { return _page; }
            set { _page = value; OnPropertyChanged("Page"); }
        }

        /// <summary>
        /// Every read returns Settings.PageSize, as in PatientListViewModel.
        /// </summary>
        public int PageSize
        {
            get { return Settings.PageSize; }
        }

        public ObservableCollection<MedicalRecord> SharedMedicalRecordsList
        {
            get { return _sharedMedicalRecordsList; }
            set { _sharedMedicalRecordsList = value; OnPropertyChanged("SharedMedicalRecordsList"); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { _isRefreshing = value; OnPropertyChanged("IsRefreshing"); }
        }

        public bool NoRecordFound
        {
            get { return _noRecordFound; }
            set { _noRecordFound = value; OnPropertyChanged("NoRecordFound"); }
        }

        public ICommand RefreshList
        {
            get
            {
                // The getter builds a new Command on every read, so each binding gets its own
                // instance; they share state only through this view model's properties.
                return new Command(async () =>
                {
                    try
                    {
                        IsRefreshing = true;
                        // Page 1 replaces the loaded rows.
                        Page = 1;
                        await GetSharedMedicalRecords(PersonId, Page, PageSize);
                    }
                    catch (Exception ex)
                    {
                        // A failure is tagged with this screen and the failing call for App
                        // Center, then shown as a toast; the rows already loaded stay, because the
                        // throw happens before the list is replaced.
                        var exProperties = new Dictionary<string, string>
                        {
                            { "screen", "medical record view model" },
                            { "error", "pulltorefresh - GetSharedMedicalRecords" }
                        };
                        Crashes.TrackError(ex, exProperties);
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    }
                    // Sits outside the try, so it runs after a success and after a handled failure
                    // alike, clearing the spinner either way.
                    this.IsRefreshing = false;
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

        /// <summary>
        /// Page 1 starts a new list; later pages append the rows not shown yet (by EhrShareId).
        /// </summary>
        public async Task GetSharedMedicalRecords(Guid personId, int page, int pageSize)
        {
            // If this call throws, the method stops before touching the list, and the exception
            // goes to the caller.
            SharedMedicalRecords response = await App.SydavexApi.GetSharedMedicalRecords(Settings.Token, personId, page, pageSize);

            // Checked only after the await, so the old rows stay visible until the new page has
            // arrived.
            if (page == 1)
            {
                SharedMedicalRecordsList = new ObservableCollection<MedicalRecord>();
            }

            // A null response or null Results adds nothing; on page 1 that still leaves the fresh,
            // empty list in place.
            if (response != null && response.Results != null)
            {
                foreach (var item in response.Results)
                {
                    // A row whose EhrShareId is already present is skipped, so a page that repeats
                    // a row shown earlier adds only the rows that are new; each check scans the
                    // whole list.
                    if (!SharedMedicalRecordsList.Any(x => x.EhrShareId == item.EhrShareId))
                    {
                        SharedMedicalRecordsList.Add(item);
                    }
                }
            }
            // Computed from the whole list, so it is true only when nothing at all is loaded, not
            // when just the latest page came back empty.
            NoRecordFound = SharedMedicalRecordsList.Count == 0;
        }
        #endregion
    }
}
