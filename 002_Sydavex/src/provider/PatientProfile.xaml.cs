/*
 * Shows one patient's profile to a provider as a tappable menu, backed by a view model taken from
 * the page's XAML binding context. The constructor binds the menu to the view model's items and
 * copies the person id from settings. The first time the page appears it fetches the patient
 * detail once, guarded by a flag, so later returns to the page skip the reload. Tapping a menu
 * entry reads the patient identity from JSON held in the list's ClassId and, by menu id, pushes a
 * screen, starts a phone or video call, or opens a message draft. Unauthorized API failures go to
 * a shared handler; other failures are logged and a toast is shown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Refit;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Sydavex.Helpers;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientProfile : BasePage
    {
        /// <summary>
        /// View model cast from the XAML BindingContext; it holds the menu items, the person id,
        /// the load flag and the fetched PersonDetail that the call features read.
        /// </summary>
        private PatientProfileViewModel _vm;
        private PersonDetail personDetail = new PersonDetail();
        /// <summary>
        /// Resolved from the XLabs IoC container when the page is created; its PhoneService is used
        /// for dialing on Android only.
        /// </summary>
        private readonly IDevice _device = Resolver.Resolve<IDevice>();

        public PatientProfile()
        {
            try
            {
                this.InitializeComponent();

                // The cast assumes the XAML sets a PatientProfileViewModel as BindingContext; any
                // other type throws here and lands in the catch below, leaving _vm null.
                _vm = (PatientProfileViewModel)BindingContext;
                // Setting LoadScreen to true makes the first OnAppearing fetch the patient detail.
                _vm.LoadScreen = true;

                lstMenu.ItemsSource = _vm.Items;
                // The person id comes from stored settings, not a constructor argument, so the
                // page loads whichever person was last saved there.
                _vm.PersonId = Settings.PersonId;

            }
            catch (Exception ex)
            {
                this.LogException(ex, "patient-profile", "constructor");
                this.ShowToast();
            }
        }

        /// <summary>
        /// Runs on every appearance, but the fetch is skipped once LoadScreen is cleared, so coming
        /// back from a pushed page does not refetch. If the fetch throws, the flag stays true and
        /// the next appearance retries.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                if (_vm.LoadScreen)
                {
                    this.ShowLoader();
                    await _vm.GetPatientDetail(_vm.PersonId);
                    this.HideLoader();
                    _vm.LoadScreen = false;
                }
            }
            catch (ApiException aex)
            {
                this.HideLoader();
                // Unauthorized responses are passed to HandleAPIException and not logged; every
                // other API status is logged and a toast is shown.
                int statusCode = (int)aex.StatusCode;

                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    this.HandleAPIException(statusCode);
                    return;
                }

                this.LogException(aex, "patient profile", "OnAppearing - GetPatientDetail event");
                this.ShowToast();
                return;
            }
            catch (Exception ex)
            {
                this.HideLoader();
                await this.HandleAsyncException(ex, "patient profile", "OnAppearing event - GetPatientDetail api call");
                return;
            }

        }

        /// <summary>
        /// The menu id selects the action. Ids 0 and 1 both open LabResults and differ only in the
        /// second argument: id 0 passes 2 and id 1 passes 1.
        /// </summary>
        private async void lstMenu_ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as ListItem;
                ((ListView)sender).SelectedItem = null;
                // The patient identity (PersonId as a Guid string, UserId, FullName) is read as
                // JSON from the list's ClassId, not from the view model. Guid.Parse throws
                // FormatException if PersonId is not a GUID, which falls to the general catch.
                var personDetails = JsonConvert.DeserializeObject<PersonUserDetails>(((ListView)sender).ClassId);

                switch (item.MenuId)
                {
                    case 0:
                        await Navigation.PushAsync(new LabResults(Guid.Parse(personDetails.PersonId), 2));
                        break;
                    case 1:
                        await Navigation.PushAsync(new LabResults(Guid.Parse(personDetails.PersonId), 1));
                        break;
                    case 2:
                        await Navigation.PushAsync(new PatientDetail(Guid.Parse(personDetails.PersonId)));
                        break;
                    case 3: // call to patient
                        this.CallToPatient();
                        break;
                    case 4:// messages
                        // Only a patient with a UserId can receive messages; otherwise an alert
                        // says the patient is not registered.
                        if (!string.IsNullOrEmpty(personDetails.UserId))
                        {
                            this.ShowLoader();
                            // NewMessage gets a one-entry list together with that same entry as
                            // the selected recipient.
                            List<AssociatedPatient> patientList = new List<AssociatedPatient>();
                            patientList.Add(new AssociatedPatient
                            {
                                Name = personDetails.FullName,
                                UserId = personDetails.UserId,
                                PersonId = Guid.Parse(personDetails.PersonId)
                            });

                            this.HideLoader();

                            // On iOS the modal is wrapped in CustomNavigationPage; other platforms
                            // push NewMessage directly.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Navigation.PushModalAsync(new CustomNavigationPage(new NewMessage(patientList, patientList[0])));
                                return;
                            }

                            await Navigation.PushModalAsync(new NewMessage(patientList, patientList[0]));
                        }
                        else
                        {

                            await DisplayAlert(Settings.DisplayAlertTitle, "This patient is not registered with " + Settings.CompanyName, "OK");
                        }
                        break;
                    case 5:// Video call
                        // The email comes from the view model's fetched PersonDetail while the
                        // name comes from the ClassId JSON, so this depends on the detail loaded
                        // in OnAppearing.
                        await App.SignalRClient.CallUser(_vm.PersonDetail.Email, personDetails.FullName);
                        break;
                    case 6:// Book appointment
                        await Navigation.PushAsync(new ProviderBook(Guid.Parse(personDetails.PersonId)));
                        break;
                    case 7:// Enter health profile
                        // Entries 7 to 9 open their screens without passing the patient id.
                        await Navigation.PushAsync(new Sydavex.Patient.HealthProfile.HealthProfile());
                        break;
                    case 8: //Download HealthProfile 
                        await Navigation.PushAsync(new DownloadHealthProfile());
                        break;
                    case 9: //Health questionnaire
                        await Navigation.PushAsync(new Sydavex.Patient.HealthQuestionnaire());
                        break;
                    case 10:// Medical Record
                        await Navigation.PushAsync(new MedicalRecords(Guid.Parse(personDetails.PersonId)));
                        break;
                    default:
                        break;
                }
            }
            catch (ApiException aex)
            {
                this.HideLoader();
                int statusCode = (int)aex.StatusCode;

                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    this.HandleAPIException(statusCode);
                    return;
                }

                this.LogException(aex, "patient profile", "istview item tabbed event - get associated patient call");
                this.ShowToast();
                return;
            }
            catch (Exception ex)
            {
                this.HideLoader();
                await this.HandleAsyncException(ex, "patient profile", "listview item tabbed event");
                return;
            }
        }
        /// <summary>
        /// Dials the view model's PersonDetail.Phone.Phone1. Android uses the XLabs PhoneService
        /// and iOS uses the Xamarin.Essentials PhoneDialer; on any other platform nothing happens.
        /// A missing or empty number shows an alert instead.
        /// </summary>
        public async void CallToPatient()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (_device.PhoneService != null)
                    {
                        if (_vm.PersonDetail.Phone != null && !string.IsNullOrEmpty(_vm.PersonDetail.Phone.Phone1))
                        {
                            _device.PhoneService.DialNumber(_vm.PersonDetail.Phone.Phone1);
                        }
                        else
                        {
                            await this.DisplayAlert(Settings.DisplayAlertTitle, "Phone number is not available", "OK");
                        }
                    }
                    else
                    {
                        await this.DisplayAlert(Settings.DisplayAlertTitle, "Your device not support this feature", "OK");
                    }
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    if (_vm.PersonDetail.Phone != null && !string.IsNullOrEmpty(_vm.PersonDetail.Phone.Phone1))
                    {
                        PhoneDialer.Open(_vm.PersonDetail.Phone.Phone1);
                    }
                    else
                    {
                        await this.DisplayAlert(Settings.DisplayAlertTitle, "Phone number is not available", "OK");
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
                // PhoneDialer.Open throws FeatureNotSupportedException where the device cannot
                // dial; it gets the same unsupported-feature alert as a null PhoneService on
                // Android.
                await this.DisplayAlert(Settings.DisplayAlertTitle, "Your device not support this feature", "OK");
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "patient profile", "call patient");
            }
        }
    }
}
