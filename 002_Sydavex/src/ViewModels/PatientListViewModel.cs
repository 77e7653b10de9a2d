/*
 * Backs a patient search list. SearchPatients asks App.SydavexApi for one page of associated
 * persons, filtered by name and date of birth, and merges the results into LocalPersonList, which
 * is then published as PersonList for binding. Page 1 starts a fresh list, and later pages append
 * to it, skipping any person already present by PersonId. RefreshPatientList handles
 * pull-to-refresh: it resets Page to 1 and sets IsRefreshing around the call. Every property
 * setter raises PropertyChanged with its own name, so bound views see each assignment.
 */
using GalaSoft.MvvmLight.Messaging;
using Sydavex.Helpers;
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MvvmValidation;
using Microsoft.AppCenter.Crashes;
using GalaSoft.MvvmLight.Views;

namespace Sydavex.ViewModels
{
    public class PatientListViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// PersonList is the collection views bind to, and LocalPersonList is the working
        /// collection that SearchPatients fills. After a non-empty result both refer to the same
        /// instance.
        /// </summary>
        private ObservableCollection<Person> _personList;
        private ObservableCollection<Person> _localPersonList;
        private bool _isRefreshing;
        private string _patientName;
        private string _patientDob;
        /// <summary>
        /// IsRead starts as true, not the default false, and nothing in this class changes it.
        /// </summary>
        private bool _isRead = true;
        private bool _isDataEmpty;
        /// <summary>
        /// Current page number for paging. RefreshPatientList sets it to 1, and SearchPatients
        /// takes the page as an argument instead of reading this value.
        /// </summary>
        private int _page;
        private bool _loadScreen;

        private Person _selectedPatient;

        public Person SelectedPatient
        {
            get
            {
                return this._selectedPatient;
            }

            set
            {
                this._selectedPatient = value;
                OnPropertyChanged("SelectedPatient");
            }
        }

        public bool LoadScreen
        {
            get
            {
                return this._loadScreen;
            }

            set
            {
                this._loadScreen = value;
                OnPropertyChanged("LoadScreen");
            }
        }

        public ObservableCollection<Person> PersonList
        {
            get
            {
                return _personList;
            }

            set
            {
                _personList = value;
                OnPropertyChanged("PersonList");
            }
        }

        public ObservableCollection<Person> LocalPersonList
        {
            get
            {
                return this._localPersonList;
            }

            set
            {
                this._localPersonList = value;
                OnPropertyChanged("LocalPersonList");
            }
        }

        public string PatientName
        {
            get
            {
                return _patientName;
            }

            set
            {
                _patientName = value;
                OnPropertyChanged("PatientName");
            }
        }

        public int Page
        {
            get
            {
                return _page;
            }

            set
            {
                _page = value;
                OnPropertyChanged("Page");
            }
        }

        /// <summary>
        /// Read from Settings.PageSize on every access and never notified, so a change there
        /// reaches the next search without raising PropertyChanged here.
        /// </summary>
        public int PageSize
        {
            get
            {
                return Settings.PageSize;
            }
        }

        public bool IsDataEmpty
        {
            get { return this._isDataEmpty; }
            set
            {
                this._isDataEmpty = value;
                OnPropertyChanged("IsDataEmpty");
            }
        }

        public string PatientDob
        {
            get
            {
                return this._patientDob;
            }

            set
            {
                this._patientDob = value;
                this.OnPropertyChanged("PatientDob");
            }
        }

        public bool IsRefreshing {
            get {
                return this._isRefreshing;
            }
            set {
                this._isRefreshing = value;
                this.OnPropertyChanged("IsRefreshing");
            }
        }

        public bool IsRead
        {
            get
            {
                return this._isRead;
            }
            set
            {
                this._isRead = value;
                OnPropertyChanged("IsRead");
            }
        }

        public ICommand RefreshPatientList
        {
            get
            {
                // A new Command is built on every read of this property. It reuses the current
                // PatientName and PatientDob, so a refresh repeats the last filter starting from
                // page 1.
                return new Command(async () =>
                {
                    try
                    {
                        IsRefreshing = true;
                        Page = 1;
                        await SearchPatients(PatientName, PatientDob, Page, PageSize);
                    }
                    catch (Refit.ApiException ex)
                    {
                        // Refit API failures are reported with their own screen and error tags,
                        // and the user then sees the same generic toast as for any other
                        // exception.
                        var exProperties = new Dictionary<string, string>
                    {
                        {"screen","patient list" },
                        {"error","Search Patients api call" },
                    };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, exProperties);
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is reported with different tags. Neither catch
                        // rethrows.
                        var exProperties = new Dictionary<string, string>
                    {
                        { "screen","patient view model" },
                        { "error", "pulltorefresh - SearchPatients" }
                    };
                        Crashes.TrackError(ex, exProperties);
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    }
                    // Runs after success or after either catch, so the refresh indicator is
                    // cleared in every one of these paths.
                    this.IsRefreshing = false;
                });
            }

        }
        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region functions
        /// <summary>
        /// CallerMemberName fills in the name when it is omitted, but the setters here pass it
        /// explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fetches one page and merges it into the bound list. Example with pageSize 20: page 1
        /// returning 20 people rebuilds the list with those 20. Page 2 returning 20 more, two of
        /// them already listed, adds 18. If page 2 returns none while 20 rows are shown, neither
        /// branch runs, so the list and IsDataEmpty stay as they are.
        /// </summary>
        public async Task SearchPatients(string patientName, string patientDob, int page, int pageSize)
        {
            // Cleared first. Only the empty-first-page branch below sets it again.
            IsDataEmpty = false;
            // Empty or null filter strings are sent as null, not as empty strings. The three
            // boolean arguments are fixed values for this screen.
            SearchPersonReponseViewModel response = await App.SydavexApi.GetAssociatedPerson(Settings.Token, false, true, !string.IsNullOrEmpty(patientName) ? patientName : null,
                !string.IsNullOrEmpty(patientDob) ? patientDob : null, true, page, pageSize);

            // Page 1 starts a new working collection. Any later page adds to the existing one,
            // which has to have been created by an earlier page-1 call.
            if (page == 1)
            {
                LocalPersonList = new ObservableCollection<Person>();
            }

            // A null response changes nothing beyond clearing IsDataEmpty above.
            if (response != null)
            {
                if (response.Results.Count > 0)
                {
                    // Collection changes are posted to the UI thread because the bound
                    // ObservableCollection raises its change notifications to the view.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var item in response.Results)
                        {
                            // De-duplicates by PersonId, so the same person is not added twice
                            // when pages overlap.
                            if (!LocalPersonList.Any(x => x.PersonId == item.PersonId))
                            {
                                // Without a profile image, a bundled placeholder file is chosen by
                                // GenderCode. Any code other than male or female gets the neutral
                                // one.
                                if (string.IsNullOrEmpty(item.ProfileImage))
                                {
                                    string imageFile = string.Empty;
                                    if (item.GenderCode == (int)GenderType.Male) { imageFile = "Patient_Male.png"; }
                                    else if (item.GenderCode == (int)GenderType.Female) { imageFile = "Patient_Female.png"; }
                                    else { imageFile = "Patient_Neutral.png"; }
                                    item.Image = imageFile;
                                }
                                else
                                {
                                    // The factory decodes the base64 text into a new MemoryStream
                                    // each time it is invoked. An invalid string therefore throws
                                    // FormatException at that point, not here.
                                    item.Image = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(item.ProfileImage)));
                                }
                                LocalPersonList.Add(item);
                            }
                        }
                        // Assigning the same instance again still raises PropertyChanged for
                        // PersonList.
                        PersonList = LocalPersonList;
                    });
                }
                else if (response.Results.Count == 0 && (page == 1 || PersonList == null || PersonList.Count == 0))
                {
                    // An empty first page also clears the rows of an earlier search.
                    Device.BeginInvokeOnMainThread(() => PersonList = LocalPersonList);
                    // Only this branch sets the flag, so a non-empty result leaves it false.
                    this.IsDataEmpty = true;
                }
            }
        }
        #endregion
    }
}
