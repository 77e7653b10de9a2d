/*
 * Shows the signed-in person's immunization list and opens a detail page for a tapped entry. The
 * view model's LoadScreen flag controls fetching: the constructor and the
 * "RefreshImmunizationsScreen" message set it, and OnAppearing fetches only while it is set, then
 * clears it.
 */
using System;
using Sydavex.services;
using Sydavex.Models;
using Sydavex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImmunizationList : BasePage
    {
        ImmunizationListViewModel _vm;

        public ImmunizationList()
        {
            try
            {
                InitializeComponent();
                // The view model comes from the BindingContext set by the XAML; the cast fails if
                // it is another type.
                _vm = (ImmunizationListViewModel)BindingContext;
                _vm.PageTitle = "Immunizations";
                _vm.LoadScreen = true;
                // Setting the flag does not fetch at once; the list reloads the next time the page
                // appears.
                MessagingCenter.Subscribe<App>(this, "RefreshImmunizationsScreen", (sender) => {
                    _vm.LoadScreen = true;
                });
            }
            catch (Exception ex)
            {
                LogException(ex, "Immunizations", "constructor");
            }
        }

        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Models.Immunization;
                ((ListView)sender).SelectedItem = null;
                // The second argument is true only when UserInd equals true.
                await Navigation.PushAsync(new ImmunizationDetail(item.EhrImmunizationId,item.UserInd == true));
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Immunizations", "item tabbed event");
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (_vm.LoadScreen)
                {
                    ShowLoader();
                    await _vm.GetImmunizations(Settings.Token, Guid.Parse(Settings.PersonId));
                    HideLoader();
                    // The flag is cleared only after a successful fetch, so a failed load retries
                    // on the next appearance.
                    _vm.LoadScreen = false;
                }
            }
            catch (Refit.ApiException refitEx)
            {
                HideLoader();
                int statusCode = (int)refitEx.StatusCode;
                // An unauthorized response goes to HandleAPIException; any other API error is
                // logged and shown as a toast.
                if (statusCode == (int)System.Net.HttpStatusCode.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(refitEx, "Immunizations", "on item appearing get all immunizations api call");
                    ShowToast();
                }

            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Immunizations", "listview on appearing");
            }
        }
    }
}
