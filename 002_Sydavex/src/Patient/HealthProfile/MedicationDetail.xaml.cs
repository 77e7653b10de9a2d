/*
 * Shows the details of one medication on a Xamarin.Forms page. The constructor takes the view
 * model that the XAML sets as BindingContext and stores the medication id on it. Each time the
 * page appears, it may send a refresh message, then reloads the medication using the saved token
 * while a loader is shown. Unauthorized API errors go to HandleAPIException, other API errors are
 * logged and shown as a toast, and any other error goes to HandleAsyncException.
 */
using System;
using Sydavex.services;
using Sydavex.ViewModels.HealthProfile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicationDetail : BasePage
    {
        private MedicationDetailViewModel _vm;

        public MedicationDetail(long medicationId, bool userInd)
        {
            try
            {
                InitializeComponent();

                // The view model comes from the XAML during InitializeComponent, so this cast must
                // follow that call.
                _vm = (MedicationDetailViewModel) BindingContext;
                _vm.MedicationId = medicationId;
            }
            catch (Exception ex)
            {
                LogException(ex, "medication-detail", "constructor");
                // If construction fails, _vm may stay null; OnAppearing's first access would then
                // throw into its general catch.
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (_vm.IsRedirectingBack)
                {
                    // Notifies subscribers of "RefreshMedicationsScreen" before reloading;
                    // IsRedirectingBack is set outside this class.
                    MessagingCenter.Send(
                        (App)Application.Current, 
                        "RefreshMedicationsScreen"
                    );
                }
                
                ShowLoader();
                
                await _vm.GetMedicationById(Settings.Token, _vm.MedicationId);

                HideLoader();
            }
            catch (Refit.ApiException apiException)
            {
                // A failed await skips the HideLoader after it, so each catch hides the loader
                // itself.
                HideLoader();

                var statusCode = (int) apiException.StatusCode;
                
                // Only 401 goes to the base page's handler, which receives the status code.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(apiException, "medication detail", "get medication by id api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "medication detail", "medication detail - on appearing");
            }
        }
    }
}
