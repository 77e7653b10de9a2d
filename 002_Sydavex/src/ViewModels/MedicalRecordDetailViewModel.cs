/*
 * Holds the three values the medical record detail page binds to: the title, the record id and a
 * busy flag. Each setter raises PropertyChanged under its own name. The class does no loading of
 * its own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// The record shown by the medical record page and its title; the page fills every property.
    /// </summary>
    public class MedicalRecordDetailViewModel : INotifyPropertyChanged
    {
        #region Properties
        private string _pageTitle;

        /// <summary>
        /// Defaults to 0, so anything that reads it before the page assigns a record gets 0 rather
        /// than an error.
        /// </summary>
        private long _ehrId;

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

        public long EhrId
        {
            get { return _ehrId; }
            set
            {
                _ehrId = value;
                OnPropertyChanged("EhrId");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The setter raises the event even when the value is unchanged, so setting IsBusy
                // to true twice notifies twice.
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
