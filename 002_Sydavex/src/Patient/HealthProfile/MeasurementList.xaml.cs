/*
 * Shows the signed-in person's measurements and opens a detail page for a tapped one. The
 * constructor takes the view model from the XAML binding context and sets its LoadScreen flag. A
 * "RefreshMeasurementsScreen" message from App sets that flag again. OnAppearing fetches data only
 * while the flag is set, then clears it, so returning to the page does not refetch unless a
 * refresh was requested.
 */
using System;
using Sydavex.services;
using Sydavex.ViewModels;
using Sydavex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Refit;
using System.Net;
using Sydavex.Helpers;
using Settings = Sydavex.services.Settings;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementList : BasePage
    {
        private MeasurementListViewModel _vm;

        public MeasurementList()
        {
            try
            {
                InitializeComponent();
                // The cast assumes the XAML sets a MeasurementListViewModel. If it fails, the
                // catch logs the error and _vm stays null.
                _vm = (MeasurementListViewModel)BindingContext;
                _vm.PageTitle = "Measurements";
                _vm.LoadScreen = true;

                // The handler only sets the flag. The reload itself happens on the next
                // OnAppearing.
                MessagingCenter.Subscribe<App>(this, "RefreshMeasurementsScreen", sender =>
                {
                    _vm.LoadScreen = true;
                });
            }
            catch (Exception ex)
            {
                LogException(ex, "History list", "Constructor");
            }

        }

        /// <summary>
        /// Handles tap on Cell item
        /// </summary>
        /// <param name="sender">Listview instance</param>
        /// <param name="e">Event args</param>
        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Measurement measurement = e.Item as Measurement;
                ((ListView)sender).SelectedItem = null;
                // A null vital-sign id becomes 0. A null or false UserInd is passed as false.
                await Navigation.PushAsync(new MeasurementDetail(measurement.EhrVitalSignId ?? 0, measurement.UserInd == true));
            }
            catch (Exception exception)
            {
                HideLoader();
                await HandleAsyncException(exception, "Allergies", "item tabbed event");
            }

        }

        protected async override void OnAppearing()
        {
            try
            {
                if (_vm.LoadScreen)
                {
                    ShowLoader();
                    await _vm.GetMeasurements(Settings.Token, Guid.Parse(Settings.PersonId));
                    HideLoader();
                    // The flag is cleared only after a successful fetch. After an exception it
                    // stays true, so the next appearance retries.
                    _vm.LoadScreen = false;
                }
            }
            catch (ApiException httpException)
            {
                HideLoader();
                HttpStatusCode statusCode = httpException.StatusCode;

                // A 401 goes to HandleAPIException and returns without logging or a toast.
                if (Convert.ToInt32(statusCode) == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    // unauthorized
                    HandleAPIException(Convert.ToInt32(statusCode));
                    return;
                }

                LogException(httpException, "Measurements", "on item appearing get all measurements api call");

                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Measurements", "listview on appearing");
            }
        }
    }
}
