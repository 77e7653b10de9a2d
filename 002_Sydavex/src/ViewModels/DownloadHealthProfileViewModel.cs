/*
 * Holds the bindable state of the health-profile download page: the title, the person id as a
 * string and a busy flag. Every setter stores the value and raises PropertyChanged with that
 * property's name, even when the value has not changed, so bindings refresh on each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// The patient whose health profile report is downloaded and the page title; the page fills
    /// every property.
    /// </summary>
    public class DownloadHealthProfileViewModel : INotifyPropertyChanged
    {
        #region Properties
        private string _pageTitle;

        private string _personId;

        private bool _isBusy;

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                _pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        public string PersonId
        {
            get { return _personId; }
            set
            {
                _personId = value;
                OnPropertyChanged("PersonId");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass the name explicitly; the CallerMemberName default only applies when a
        /// caller leaves the argument out.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
