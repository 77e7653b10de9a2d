/*
 * Supplies the list view models for one patient's health-profile sections. A generic base holds
 * the bound collection, the empty-state flag and the refresh flags. Each subclass shows the
 * collection under its own property name, passes that name to the base, and loads by handing Load
 * the matching App.SydavexApi method. Load remembers the patient and the fetch delegate, so the
 * shared RefreshList command can repeat the last load. That command sends an expired session back
 * to login, and reports other failures with a crash record and a toast. Measurements are grouped
 * by type before they reach the list.
 */
using Microsoft.AppCenter.Crashes;
using Sydavex.Helpers;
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
    /// Shape shared by the nine health-profile section lists: one patient's records of a section,
    /// the empty state, pull to refresh and the reload flags the list pages keep.
    /// </summary>
    public class HealthProfileListViewModel<T> : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// Must match the name of the subclass's public list property exactly, because a new list
        /// is announced only under this name. If they differ, that binding keeps the old
        /// collection.
        /// </summary>
        private readonly string _listName;
        /// <summary>
        /// Starts as an empty collection, so the bound property is not null before the first load.
        /// </summary>
        private ObservableCollection<T> _list = new ObservableCollection<T>();
        private string _pageTitle;
        private bool _noRecordFound;
        private bool _isRefreshing;
        private Guid _personId;
        /// <summary>
        /// Set by Load and read by RefreshList. Both stay unset until the first Load, so a refresh
        /// before that fetches nothing.
        /// </summary>
        private Func<string, Guid, Task<List<T>>> _fetch;

        /// <summary>
        /// listName is the property the page binds the list by, so a new list is announced under it.
        /// </summary>
        protected HealthProfileListViewModel(string listName)
        {
            _listName = listName;
        }

        /// <summary>
        /// Only stored here; the pages use these flags to decide when to load again.
        /// </summary>
        public bool HasScreenLoaded { get; set; }

        public bool IsRedirectingBack { get; set; }

        public bool LoadScreen { get; set; }

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                _pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        public bool NoRecordFound
        {
            get { return _noRecordFound; }
            set
            {
                _noRecordFound = value;
                OnPropertyChanged("NoRecordFound");
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Subclasses expose this through their own property. The setter raises the change under
        /// _listName, not "List".
        /// </summary>
        protected ObservableCollection<T> List
        {
            get { return _list; }
            set
            {
                _list = value;
                OnPropertyChanged(_listName);
            }
        }
        #endregion

        #region functions
        /// <summary>
        /// Pull to refresh: loads the same patient's list again with the current token.
        /// </summary>
        public ICommand RefreshList
        {
            get
            {
                // A new Command is built on each read of the property. All of them refresh the
                // same stored patient and fetch delegate.
                return new Command(async () =>
                {
                    try
                    {
                        IsRefreshing = true;
                        // Uses Settings.Token at refresh time, not the token from the first load,
                        // so a token renewed since then is used.
                        if (_fetch != null)
                            await Load(Settings.Token, _personId, _fetch);
                    }
                    catch (Refit.ApiException ex) when ((int)ex.StatusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {
                        // As the pages' HandleAPIException: an expired session goes back to login.
                        MessagingCenter.Send((App)Application.Current, "RedirectToLogin");
                        Application.Current.MainPage = new LoginScreen(null);
                    }
                    catch (Exception ex)
                    {
                        // Other errors are reported with PageTitle as the screen name and shown as
                        // a toast; the list keeps its previous rows.
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "screen", PageTitle }, { "error", "pulltorefresh" } });
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    }
                    // Reached after success and after either handled error, so a handled failure
                    // also clears the spinner.
                    IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Fills the list with what fetch returns and sets NoRecordFound when it is empty. A
        /// Refit.ApiException reaches the page, which branches on 401.
        /// </summary>
        protected async Task Load(string token, Guid personId, Func<string, Guid, Task<List<T>>> fetch)
        {
            // Stored before the fetch, so if the fetch fails, a pull to refresh tries the same
            // patient and source again.
            _personId = personId;
            _fetch = fetch;
            // A null result counts as empty: the list is cleared and NoRecordFound becomes true.
            var rows = await fetch(token, personId) ?? new List<T>();
            // Each load builds a new collection, so rows never build up across loads; 5 rows
            // followed by a load of 3 leaves 3.
            List = new ObservableCollection<T>(rows);
            NoRecordFound = rows.Count == 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    public class ConditionListViewModel : HealthProfileListViewModel<Models.Condition>
    {
        public ConditionListViewModel() : base("ConditionsList") { }

        /// <summary>
        /// The page binds to this name, so it must stay the same as the string passed to the base
        /// constructor.
        /// </summary>
        public ObservableCollection<Models.Condition> ConditionsList { get { return List; } }

        public Task GetConditions(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetConditions); }
    }

    public class FileListViewModel : HealthProfileListViewModel<EhrFile>
    {
        public FileListViewModel() : base("FilesList") { }

        public ObservableCollection<EhrFile> FilesList { get { return List; } }

        public Task GetFiles(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetFiles); }
    }

    public class HistoryListViewModel : HealthProfileListViewModel<History>
    {
        public HistoryListViewModel() : base("HistoryList") { }

        public ObservableCollection<History> HistoryList { get { return List; } }

        public Task GetHistory(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetHistory); }
    }

    public class ImmunizationListViewModel : HealthProfileListViewModel<Immunization>
    {
        public ImmunizationListViewModel() : base("ImmunizationsList") { }

        public ObservableCollection<Immunization> ImmunizationsList { get { return List; } }

        public Task GetImmunizations(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetImmunizations); }
    }

    public class MeasurementListViewModel : HealthProfileListViewModel<PageTypeGroup<Measurement>>
    {
        public MeasurementListViewModel() : base("MeasurementsList") { }

        public ObservableCollection<PageTypeGroup<Measurement>> MeasurementsList { get { return List; } }

        public Task GetMeasurements(string token, Guid personId)
        {
            // Wraps the API call so that the stored fetch delegate returns groups, which means a
            // refresh groups the readings again.
            return Load(token, personId, async (t, p) => Group(await App.SydavexApi.GetMeasurements(t, p)));
        }

        /// <summary>
        /// One group per measurement type in type order, titled with the type's name (Weight,
        /// Height, ..., Other), the newest reading first.
        /// </summary>
        public static List<PageTypeGroup<Measurement>> Group(List<Measurement> measurements)
        {
            // Example: readings with type keys 3, 1, 3 give two groups, key 1 first and then key
            // 3, and key 3's two readings are sorted newest VitalSignDateTime first. A null input
            // gives an empty list.
            return (measurements ?? new List<Measurement>()).GroupBy(m => m.VitalSignTypeId.Value).OrderBy(g => g.Key).Select(g =>
            {
                // Value keeps the numeric type key, and Title takes the description that
                // EnumHelper gives for it.
                var group = new PageTypeGroup<Measurement> { Title = EnumHelper.GetDescription((VitalSignTypes)g.Key), Value = g.Key };
                group.AddRange(g.OrderByDescending(m => m.VitalSignDateTime));
                return group;
            }).ToList();
        }
    }

    public class MedicationListViewModel : HealthProfileListViewModel<Medication>
    {
        public MedicationListViewModel() : base("MedicationsList") { }

        public ObservableCollection<Medication> MedicationsList { get { return List; } }

        public Task GetMedications(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetMedications); }
    }

    public class ProcedureListViewModel : HealthProfileListViewModel<Procedure>
    {
        public ProcedureListViewModel() : base("ProceduresList") { }

        public ObservableCollection<Procedure> ProceduresList { get { return List; } }

        public Task GetProcedures(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetProcedures); }
    }

    public class ResultListViewModel : HealthProfileListViewModel<Result>
    {
        public ResultListViewModel() : base("ResultsList") { }

        public ObservableCollection<Result> ResultsList { get { return List; } }

        public Task GetResults(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetResults); }
    }
}

namespace Sydavex.ViewModels.HealthProfile
{
    /// <summary>
    /// Sits in the HealthProfile namespace with the detail view models but uses the same base as
    /// the other lists.
    /// </summary>
    public class AllergiesListViewModel : HealthProfileListViewModel<Allergy>
    {
        public AllergiesListViewModel() : base("AllergiesList") { }

        public ObservableCollection<Allergy> AllergiesList { get { return List; } }

        public Task GetAllergies(string token, Guid personId) { return Load(token, personId, App.SydavexApi.GetAllergies); }
    }
}
