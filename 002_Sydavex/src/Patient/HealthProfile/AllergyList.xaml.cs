/*
 * Shows the patient's allergy list, fetching it through the view model when the page appears and
 * opening a detail page when a row is tapped. The HasScreenLoaded and IsRedirectingBack flags on
 * the shared view model decide whether OnAppearing refetches.
 */
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels.HealthProfile;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllergyList : BasePage
    {       
        private AllergiesListViewModel _vm;
        public AllergyList()
        {
            try
            {
                InitializeComponent();
                // The view model comes from the binding context set by InitializeComponent, so
                // this cast must come after it.
                _vm = (AllergiesListViewModel)BindingContext;
                _vm.PageTitle = "Allergies";
                _vm.HasScreenLoaded = false;
            }
            catch (Exception exception)
            {
                LogException(exception, "allergy list", "constructor");
            }
        }

        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var allergyItem = e.Item as Allergy;
                ListView listView = sender as ListView;
                // Clearing the selection lets the same row be tapped again.
                listView.SelectedItem = null;
                // The flag passed is true only when UserInd has a value and that value is true, so
                // a null UserInd gives false.
                await Navigation.PushAsync(new AllergyDetail(allergyItem.EhrAllergyId, allergyItem.UserInd.HasValue && allergyItem.UserInd.Value));
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Allergies", "item tabbed event");
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // If this page is on top of the navigation stack, the list is marked for reload;
                // otherwise it counts as loaded and the fetch is skipped.
                if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id == Id)
                    _vm.HasScreenLoaded = false;
                else
                    _vm.HasScreenLoaded = true;

                // IsRedirectingBack forces one reload even when the stack check said loaded.
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }

                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetAllergies(Sydavex.services.Settings.Token, Guid.Parse(Sydavex.services.Settings.PersonId));
                    HideLoader();

                    _vm.HasScreenLoaded = true;
                    _vm.IsRedirectingBack = false;
                }
            }
            catch (Refit.ApiException ex)
            {
                HideLoader();
                var   statusCode = (int)ex.StatusCode;
                // Only a 401 goes to HandleAPIException; any other status is logged and a toast is
                // shown.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    HandleAPIException(statusCode);
                else
                {
                    LogException(ex, "Allergies", "on item appearing get all allergies api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Allergies", "listview on appearing");
            }
        }
    }
}
