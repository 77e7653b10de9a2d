/*
 * Loads the user's notifications page by page into a bound list, skips any notification already
 * shown, and adds a display string for each one's creation time. The pull-to-refresh command
 * resets PageNumber to 1 and calls GetNotifications, then catches and reports any failure. Callers
 * that load more pages pass the page number themselves. Each load builds or extends a local list
 * and assigns it back once, so the view gets one property change per load.
 */
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using Microsoft.AppCenter.Crashes;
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
    /// View model for the paged notification list, newest first as the server sends it.
    /// </summary>
    public class NotificationViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// Starts empty rather than null, so the list binding has a collection before the first
        /// load.
        /// </summary>
        private ObservableCollection<Notification> _notificationList = new ObservableCollection<Notification>();

        private bool _isRefreshing;

        private bool _noRecordFound;

        /// <summary>
        /// Starts at 1, so a first load that passes PageNumber asks for the first page and gets a
        /// fresh list.
        /// </summary>
        public int PageNumber { get; set; } = 1;

        public int PageSize
        {
            get
            {
                return Settings.PageSize;
            }
        }

        public bool HasScreenLoaded { get; set; }

        public ObservableCollection<Notification> NotificationList
        {
            get
            {
                return this._notificationList;
            }
            set
            {
                this._notificationList = value;
                OnPropertyChanged("NotificationList");
            }
        }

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

        public bool NoRecordFound
        {
            get
            {
                return this._noRecordFound;
            }
            set
            {
                this._noRecordFound = value;
                OnPropertyChanged("NoRecordFound");
            }
        }

        public ICommand RefreshNotification
        {
            get
            {
                // A new Command is built on every read of this property.
                return new Command(async () =>
                {
                    try
                    {
                        IsRefreshing = true;
                        PageNumber = 1;
                        await GetNotifications(PageNumber, PageSize);
                    }
                    catch (Exception ex)
                    {
                        // The failure is tagged with this screen and the failing call, then a
                        // toast tells the user. The old list stays, because it is replaced only
                        // after a fetch succeeds.
                        var exProperties = new Dictionary<string, string>
                        {
                            { "screen", "notification view model" },
                            { "error", "pulltorefresh - GetNotifications" }
                        };
                        Crashes.TrackError(ex, exProperties);
                        DependencyService.Get<IProgressService>().ShowToast("An error has occured.Please try again later.");
                    }
                    // Outside the try, so the spinner clears after a success and after a handled
                    // failure.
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
        /// Page 1 starts a new list, other pages append; CreatedAtText is filled here as
        /// MarkNotificationAsRead fills it, since the server does not send it.
        /// </summary>
        public async Task GetNotifications(int page, int pageSize)
        {
            // Cleared before the request, so the empty state hides while loading. If the request
            // throws, it stays false even when the list is empty.
            NoRecordFound = false;
            NotificationResponse response = await App.SydavexApi.GetNotifications(Settings.Token, page, pageSize);

            // Page 1 builds a new collection, so refreshing drops any rows the server no longer
            // returns.
            var list = page == 1 ? new ObservableCollection<Notification>() : NotificationList;
            // The filter is lazy and checks the list as it grows, so an id repeated within one
            // response is added only once. A null response or null Results throws here.
            foreach (var item in response.Results.Where(x => !list.Any(y => y.NotificationId == x.NotificationId)))
            {
                // CreatedAt is nullable; when it has no value, CreatedAtText keeps whatever it
                // already held.
                if (item.CreatedAt != null)
                {
                    // Both parts use the device's local time, and hh is the 12-hour clock with a
                    // leading zero: a local time of 16:05 gives 04:05 PM in an English culture.
                    item.CreatedAtText = $"Sent: {item.CreatedAt.Value.ToLocalTime().ToString("MM/dd/yy")} - {item.CreatedAt.Value.ToLocalTime().ToString("hh:mm tt")}";
                }
                list.Add(item);
            }
            // Assigned on later pages too, even though list is then the same instance, so
            // PropertyChanged fires once per load.
            NotificationList = list;
            // Computed from the whole list, so a later page with nothing new does not show the
            // empty state.
            NoRecordFound = list.Count == 0;
        }
        #endregion
    }
}
