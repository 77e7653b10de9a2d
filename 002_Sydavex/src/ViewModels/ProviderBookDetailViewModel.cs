/*
 * Holds the bindable values of a provider detail screen: page title, email, full name, provider id
 * and a busy flag. It has no logic of its own. Each setter stores the value and raises
 * PropertyChanged under the matching public name so bound views refresh.
 */
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Sydavex.ViewModels
{
    public class ProviderBookDetailViewModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The string and bool backing stores are private auto-properties used like fields, while
        /// _providerId is a plain field. Only the public properties raise notifications.
        /// </summary>
        private string _pageTitle { get; set; }

        private string _email { get; set; }

        private string _fullName { get; set; }

        private long _providerId ;

        private bool _isBusy { get; set; } = false;

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                _pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        public long ProviderId
        {
            get { return _providerId; }
            set
            {
                _providerId = value;
                OnPropertyChanged("ProviderId");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");

            }
        }

        public string FullName
        {
            get { return _fullName; }
            set
            {
                _fullName = value;
                OnPropertyChanged("FullName");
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

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Leaves every value at its default until a caller assigns the properties.
        /// </summary>
        public ProviderBookDetailViewModel()
        {
        }
    }
}
