/*
 * Loads and shows one patient's profile. The constructor only stores the person id in a new view
 * model. Each time the page appears, it fetches the profile from the API and copies the fields
 * into that view model. It then builds a one-line address, picks either the decoded photo or a
 * placeholder by gender, and finally binds and reveals the details. API errors other than
 * Unauthorized are logged and shown as a toast.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.ViewModels;
using Sydavex.services;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientDetail : BasePage
    {
        private PatientDetailViewModel _vm;

        public PatientDetail(Guid personId)
        {
            try
            {
                //setup bindables
                InitializeComponent();

                //init view model
                _vm = new PatientDetailViewModel();
                _vm.PersonId = personId;
            }
            catch (Exception ex)
            {
                LogException(ex, "patient-detail", "constructor");
                ShowToast();
            }
        }

        /// <summary>
        /// Runs on every appearance, so the profile is fetched again each time. Because this is
        /// async void, nothing awaits it, and every exception has to be caught here.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                ShowLoader();

                //Get patient details
                await GetPatientDetails(_vm.PersonId.ToString());
                
                HideLoader();
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();

                // StatusCode is an enum, so it is cast to int to compare it with the app's own
                // status enum.
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    // Unauthorized is passed to the shared handler and returns early, so it is
                    // neither logged nor toasted.
                    HandleAPIException(statusCode);
                    return;
                }

                LogException(ex, "patient details", "GetPatientDetails api call");
                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "patient detail", "GetPatientDetails");
            }
        }

        private async Task GetPatientDetails(string personId)
        {
            // If the response is null, nothing is bound and patientInfo is never made visible.
            PatientProfileDetails response = await App.SydavexApi.GetPatientProfileDetails(Settings.Token, personId);

            if (response != null)
            {
                _vm.FirstName = response.FirstName;
                _vm.LastName = response.LastName;
                _vm.Email = response.Email;
                _vm.DOB = response.DOB;
                _vm.Gender = response.Gender;
                // A missing Address or Phone object becomes empty strings, so the IsNullOrEmpty
                // checks below treat those parts as absent.
                _vm.StreetAddress = response.Address != null ? response.Address.StreetAddress1 : string.Empty;
                _vm.City = response.Address != null ? response.Address.City : string.Empty;
                _vm.Zip = response.Address != null ? response.Address.Zip : string.Empty;
                _vm.State = response.Address != null ? response.Address.State : string.Empty;
                _vm.Phone = response.Phone != null ? formatPhoneNumber(response.Phone.Phone1) : string.Empty;
                _vm.EXT = response.Phone != null ? response.Phone.PhoneExt : string.Empty;


                // The separators follow each part that is present. City "Springfield", State "IL",
                // Zip "62701" gives "Springfield, IL - 62701". With no Zip this gives
                // "Springfield, IL - ", ending in the dash.
                StringBuilder addressSb = new StringBuilder();
                if (!string.IsNullOrEmpty(_vm.City))
                {
                    addressSb.Append(_vm.City);
                    addressSb.Append(", ");
                }

                if (!string.IsNullOrEmpty(_vm.State))
                {
                    addressSb.Append(_vm.State);
                    addressSb.Append(" - ");
                }

                if (!string.IsNullOrEmpty(_vm.Zip))
                {
                    addressSb.Append(_vm.Zip);
                }
                _vm.Address = addressSb.ToString();

                //if there is no image data
                if (string.IsNullOrEmpty(response.ProfileImage))
                {
                    // Image visibility is switched directly on the named controls, while
                    // ProfileImage holds either a resource name or an ImageSource.
                    _vm.ImageDataPresent = false;
                    //hide user's image
                    userImage.IsVisible = false;
                    //show placeholder image
                    userPlaceholderImage.IsVisible = true;

                    //modify placeholder image based on gender
                    if (response.GenderCode == (int)GenderType.Male)
                    {
                        // Only Male and Female get gendered placeholders; any other value falls
                        // back to the neutral one.
                        _vm.ProfileImage = "Patient_Male";
                    }
                    else if (response.GenderCode == (int)GenderType.Female)
                    {
                        _vm.ProfileImage = "Patient_Female";
                    }
                    // if other
                    else
                    {
                        _vm.ProfileImage = "Patient_Neutral";
                    }
                }
                else
                {
                    _vm.ImageDataPresent = true;
                    userImage.IsVisible = true;
                    userPlaceholderImage.IsVisible = false;
                    // The factory decodes the Base64 text into a new MemoryStream each time the
                    // image source asks for a stream.
                    _vm.ProfileImage = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(System.Convert.FromBase64String(response.ProfileImage));
                    });
                }

                //set binding context
                BindingContext = _vm;

                //show details
                patientInfo.IsVisible = true;
            }
        }

        /// <summary>
        /// Strips every non-digit, then formats the digits as a number. Null or empty input is
        /// returned unchanged, and input with no digits returns an empty string.
        /// </summary>
        private static string formatPhoneNumber(string phoneNum)
        {
            if (!string.IsNullOrEmpty(phoneNum))
            {
                string formatString = "(###) ###-####";
                Regex rgx = new Regex("[^\\d]");
                phoneNum = rgx.Replace(phoneNum, "");

                if (phoneNum.Length > 0)
                {
                    // The # placeholders fill from the right. "555.123.4567" gives "(555)
                    // 123-4567" and "15551234567" gives "(1555) 123-4567". "0123456789" loses its
                    // leading zero and gives "(12) 345-6789". More than 19 digits make
                    // Convert.ToInt64 throw OverflowException.
                    phoneNum = Convert.ToInt64(phoneNum).ToString(formatString);
                }
            }

            return phoneNum;
        }
    }
}
