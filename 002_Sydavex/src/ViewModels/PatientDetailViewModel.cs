/*
 * Carries the patient details screen's values as notifying properties, each with its own field and
 * a setter that raises PropertyChanged under its own name. The address is kept both as parts
 * (StreetAddress, City, State, Zip) and as a ready Address string, so the view can bind to either
 * without formatting. Nothing here keeps the two forms in step when one of them changes. PersonId
 * is the only value that raises no notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// The read-only fields of the patient details screen. The page fills every property from
    /// GetPatientProfileDetails and formats Phone and Address itself.
    /// </summary>
    public class PatientDetailViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// The string fields start null, and the image flag starts false, so a binding read before
        /// the page fills them shows nothing.
        /// </summary>
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _gender;
        private string _streetAddress;
        private string _city;
        private string _state;
        private string _zip;
        private string _phone;
        private string _ext;
        private string _address;
        /// <summary>
        /// Nullable, so an unknown birth date can be stored as null rather than as a placeholder
        /// date.
        /// </summary>
        private DateTime? _dob;
        private ImageSource _profileImage;
        /// <summary>
        /// Kept apart from ProfileImage, so a view can tell a real photo from the placeholder
        /// without inspecting the image source.
        /// </summary>
        private bool _imageDataPresent;

        /// <summary>
        /// Not bound to the view: it raises no PropertyChanged.
        /// </summary>
        public Guid PersonId { get; set; }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; OnPropertyChanged("FirstName"); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; OnPropertyChanged("LastName"); }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged("Email"); }
        }

        public string Gender
        {
            get { return _gender; }
            set { _gender = value; OnPropertyChanged("Gender"); }
        }

        public string StreetAddress
        {
            get { return _streetAddress; }
            set { _streetAddress = value; OnPropertyChanged("StreetAddress"); }
        }

        public string City
        {
            get { return _city; }
            set { _city = value; OnPropertyChanged("City"); }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged("State"); }
        }

        public string Zip
        {
            get { return _zip; }
            set { _zip = value; OnPropertyChanged("Zip"); }
        }

        public string Phone
        {
            get { return _phone; }
            set { _phone = value; OnPropertyChanged("Phone"); }
        }

        public string EXT
        {
            get { return _ext; }
            set { _ext = value; OnPropertyChanged("EXT"); }
        }

        /// <summary>
        /// "City, State - Zip", joined by the page.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { _address = value; OnPropertyChanged("Address"); }
        }

        /// <summary>
        /// A date, so the XAML's MM/dd/yyyy StringFormat applies.
        /// </summary>
        public DateTime? DOB
        {
            get { return _dob; }
            set { _dob = value; OnPropertyChanged("DOB"); }
        }

        /// <summary>
        /// The decoded photo, or the file name of the gender placeholder.
        /// </summary>
        public ImageSource ProfileImage
        {
            get { return _profileImage; }
            set { _profileImage = value; OnPropertyChanged("ProfileImage"); }
        }

        public bool ImageDataPresent
        {
            get { return _imageDataPresent; }
            set { _imageDataPresent = value; OnPropertyChanged("ImageDataPresent"); }
        }
        #endregion

        #region events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its name explicitly, so CallerMemberName is only a default for
        /// callers that omit the argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
