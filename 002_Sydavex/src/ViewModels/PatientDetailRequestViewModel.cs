using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Sydavex.services;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the access request for a network patient: the patient shown and the request
    /// itself.
    /// </summary>
    public class PatientDetailRequestViewModel : INotifyPropertyChanged
    {
        #region notifiers
        private string _patientNameText;
        private string _patientDobText;
        private string _patientGenderText;

        public string PersonId { get; set; }

        public string PatientNameText
        {
            get { return _patientNameText; }
            set { _patientNameText = value; OnPropertyChanged("PatientNameText"); }
        }

        public string PatientDobText
        {
            get { return _patientDobText; }
            set { _patientDobText = value; OnPropertyChanged("PatientDobText"); }
        }

        public string PatientGenderText
        {
            get { return _patientGenderText; }
            set { _patientGenderText = value; OnPropertyChanged("PatientGenderText"); }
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
        /// Asks the server for access to PersonId; the page closes whatever the answer.
        /// </summary>
        public async Task SendRequest()
        {
            await App.SydavexApi.RequestPersonDetail(Settings.Token, PersonId);
        }
        #endregion
    }
}
