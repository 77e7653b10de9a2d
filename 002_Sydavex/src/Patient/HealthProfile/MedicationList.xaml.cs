/*
 * Shows the medication list for the person id in settings and opens a detail page for a tapped
 * entry. The view model's LoadScreen flag decides when to fetch. The constructor and the
 * RefreshMedicationsScreen message set it, and OnAppearing fetches with the stored token, then
 * clears it. Returning from the detail page therefore reloads only if that message was sent.
 */
using Sydavex.ViewModels;
using Refit;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Models;
using Sydavex.Helpers;
namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicationList : BasePage
    {
        MedicationListViewModel _vm;
        public MedicationList()
        {

            try
            {
                InitializeComponent();
                // The XAML must set a MedicationListViewModel as BindingContext; any other type
                // makes the cast throw, which is logged and leaves _vm null.
                _vm = (MedicationListViewModel)BindingContext;
                _vm.PageTitle = "Medications";
                _vm.LoadScreen = true;
                MessagingCenter.Subscribe<App>(this, "RefreshMedicationsScreen", (sender) => _vm.LoadScreen = true);

            }
            catch (Exception ex)
            {
                LogException(ex, "medication list", "Constructor");
            }
        }

        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var model = e.Item as Medication;
                var listView = (ListView)sender;
                // Clearing the selection lets the same row be tapped again.
                listView.SelectedItem = null;
                // A null id becomes the default value, and a null UserInd counts as false.
                await Navigation.PushAsync(new MedicationDetail(model.EhrMedicationId.GetValueOrDefault(), model.UserInd == true));

            }
            catch (Exception exn)
            {
                HideLoader();
                await HandleAsyncException(exn, "Medications", "item tabbed event");
            }
        }
        protected async override void OnAppearing()
        {
            try
            {
                if (_vm.LoadScreen)
                {
                    ShowLoader();
                    await _vm.GetMedications(services.Settings.Token, Guid.Parse(services.Settings.PersonId));
                    HideLoader();
                    // Reached only on success; if the fetch throws, the flag stays set and the
                    // next appearance retries.
                    _vm.LoadScreen = false;
                }
            }
            catch(ApiException aex)
            {
                HideLoader();
                var statusCode = (int)aex.StatusCode;
                // Unauthorized responses go to HandleAPIException and skip logging and the toast.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized) { HandleAPIException(statusCode); return; }
                LogException(aex, "Medications", "on item appearing get all medications api call");
                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Medications", "listview on appearing");
            }
        }
    }
}
