/*
 * Backs a patient profile screen. The constructor fills Items with a fixed action menu.
 * GetPatientDetail loads one person's details from App.SydavexApi, attaches an image and publishes
 * the result as PersonDetail. ImageDataPresent tells bindings whether that image is the person's
 * own profile picture or a gender-based placeholder. Setters raise PropertyChanged with their own
 * names.
 */
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    public class PatientProfileViewModel : INotifyPropertyChanged
    {
        #region notifiers
        private string _personId;
        private PersonDetail _personDetail;
        /// <summary>
        /// Starts as an empty collection and is then replaced when the constructor calls BindItems.
        /// </summary>
        private ObservableCollection<ListItem> _items = new ObservableCollection<ListItem>();
        private bool _loadScreen;
        private bool _imageDataPresent;

        public PatientProfileViewModel()
        {
            this.BindItems();
        }
        public bool LoadScreen
        {
            get
            {
                return _loadScreen;
            }
            set {
                this._loadScreen = value;
                this.OnPropertyChanged("LoadScreen");
            }
        }

        public bool ImageDataPresent
        {
            get
            {
                return this._imageDataPresent;
            }
            set {
                this._imageDataPresent = value;
                this.OnPropertyChanged("ImageDataPresent");
            }
        }
        public string PersonId
        {
            get { return this._personId; }
            set {
                this._personId = value;
                OnPropertyChanged("PersonId");
            }
        }
        public ObservableCollection<ListItem> Items
        {
            get { return this._items; }
            set {
                this._items = value;
                OnPropertyChanged("Items");
            }
        }

        public PersonDetail PersonDetail
        {
            get
            {
                return this._personDetail;
            }
            set {
                this._personDetail = value;
                OnPropertyChanged("PersonDetail");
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
        /// Rebuilds the menu as a new collection of eleven entries and raises PropertyChanged for
        /// Items. Display order follows this list, not MenuId. The entry with MenuId 10 sits third,
        /// so from that row on a row's position no longer matches its MenuId.
        /// </summary>
        public void BindItems()
        {
            this.Items = new ObservableCollection<ListItem>
                {
                    new ListItem {MenuId=0,MenuText = "Outpatient Lab and Reports", Icon="Labs_Action"},
                    new ListItem { MenuId=1,MenuText = "Inpatient Records and Reports", Icon="Medical_Record_Action"},
                    new ListItem { MenuId=10,MenuText= "Patient Medical Records", Icon="Medical_Record_Action"},
                    new ListItem { MenuId=2,MenuText = "Patient Details", Icon="Patient_Action"},
                    new ListItem { MenuId=3,MenuText = "Call Patient", Icon="Phone_Action"},
                    new ListItem { MenuId=4,MenuText = "Message Patient", Icon="Message_Action"},
                    new ListItem { MenuId=5,MenuText = "Video Call Patient", Icon="Phone_Action"},
                    new ListItem { MenuId=6,MenuText = "Provider Team", Icon="Providerteam_Action"},
                    new ListItem { MenuId=7,MenuText = "Health Profile", Icon="health_profile"},
                    new ListItem { MenuId=8,MenuText="Download health Profile",Icon="health_profile"},
                    new ListItem{ MenuId=9,MenuText="Health Questionaire", Icon="health_questionnaire_icon"}
                };
        }

        /// <summary>
        /// A null response leaves PersonDetail and ImageDataPresent unchanged, so the previous
        /// person's data stays bound. The image and the flag are set on the object before
        /// PersonDetail is assigned, so the single PersonDetail notification delivers the finished
        /// object.
        /// </summary>
        public async Task GetPatientDetail(string personId)
        {
            PersonDetail personDetail = await App.SydavexApi.GetPersonDetail(Settings.Token, personId);
            if (personDetail != null) {
                if (string.IsNullOrEmpty(personDetail.ProfileImage))
                {
                    personDetail.Image = GetPatientImage(personDetail.GenderCode);
                    ImageDataPresent = false;
                }
                else
                {
                    // The base64 text is decoded inside the stream factory each time it runs. An
                    // invalid value therefore throws FormatException there, not in this method.
                    personDetail.Image = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(personDetail.ProfileImage)));
                    ImageDataPresent = true;
                }
                PersonDetail = personDetail;                
            }
        }

        /// <summary>
        /// Maps GenderCode to a placeholder image name. Any value other than male or female falls
        /// back to the neutral image. The returned names carry no file extension.
        /// </summary>
        private string GetPatientImage(int genderCode) {
            if (genderCode == (int)GenderType.Male)
            {
                return "Patient_Male";
            }
            else if (genderCode == (int)GenderType.Female)
            {
                return "Patient_Female";
            }
            else
            {
                return "Patient_Neutral";
            }
        }
        #endregion


    }
}
