/*
 * Shows one health measurement, loaded by its id through the view model that the XAML binding
 * context supplies. The constructor stores the id and clears two view-model flags, and OnAppearing
 * uses those flags and the navigation stack to decide whether to fetch again. When the page is
 * flagged as being returned to, it first messages the app to refresh the measurement list.
 * Unauthorized API errors go to HandleAPIException; other failures are logged and reported with a
 * toast.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.ViewModels.HealthProfile;
using Sydavex.services;
using System;
using Refit;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementDetail : BasePage
    {
        MeasurementDetailViewModel _vm;

        public MeasurementDetail (long measurementId, bool userInd)
        {
            try
            {
                InitializeComponent();
                // The cast expects the XAML to set a MeasurementDetailViewModel; any other context
                // throws, and the catch below logs it.
                _vm = (MeasurementDetailViewModel)BindingContext;
                _vm.HasScreenLoaded = false;
                _vm.IsRedirectingBack = false;
                _vm.VitalSignId = measurementId;
            }
            catch (Exception ex)
            {
                LogException(ex, "measurement-detail", "constructor");
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // A fetch is wanted only while this page is on top of the stack; otherwise the
                // flag marks the screen as already loaded.
                if (this.Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }

                if (_vm.IsRedirectingBack)
                {
                    // Looks at the page two below the top of the stack and only messages the app
                    // when that page is a MeasurementList.
                    var page = Navigation.NavigationStack[Navigation.NavigationStack.Count - 3];
                    if (page != null && page.GetType().FullName == typeof(MeasurementList).FullName)
                    {
                        //Call refresh vitalsigns
                        MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "RefreshMeasurementsScreen");
                    }
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }

                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetMeasurementById(Sydavex.services.Settings.Token, _vm.VitalSignId);
                    HideLoader();
                    // The flag is set only after the fetch succeeds, so a failed fetch leaves it
                    // false and the next appearance tries again.
                    _vm.HasScreenLoaded = true;
                    _vm.IsRedirectingBack = false;
                }
            }
            catch (ApiException apiEx)
            {
                HideLoader();
                var statusCode = (int)apiEx.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);

                }
                else
                {
                    LogException(apiEx, "measurement detail", "get measurement by id api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "measurement detail", "measurement detail - on appearing");
            }
        }
    }
}
