/*
 * Shows a list of procedures. The constructor takes the view model from the XAML binding context
 * and flags it to load. OnAppearing fetches the procedures only while that flag is set, then
 * clears it. A "RefreshProceduresScreen" message from App sets the flag again, so the next
 * appearance reloads.
 */
using System;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProcedureList : BasePage
    {
        private ProcedureListViewModel _vm;
        public ProcedureList()
        {
            try
            {
                InitializeComponent();
                // The cast assumes XAML set a ProcedureListViewModel as the BindingContext; if it
                // did not, the exception is logged below and _vm stays null.
                _vm = (ProcedureListViewModel)BindingContext;
                _vm.PageTitle = "Procedures";
                _vm.LoadScreen = true;

                // This only sets the flag; the data is fetched on the next OnAppearing, not at
                // once.
                MessagingCenter.Subscribe<App>(this, "RefreshProceduresScreen", (sender) =>
                {
                    _vm.LoadScreen = true;
                });

            }
            catch (Exception ex)
            {
                LogException(ex, "procedure list", "Constructor");
            }
        }
        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Models.Procedure;
                ((ListView)sender).SelectedItem = null;
                // A null EhrProcedureId becomes 0, and a UserInd that is null or false passes
                // false.
                await Navigation.PushAsync(new ProcedureDetail(item.EhrProcedureId.GetValueOrDefault(), item.UserInd == true));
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
                if (_vm.LoadScreen)
                {
                    ShowLoader();
                    // A malformed PersonId makes new Guid throw a FormatException, which the
                    // general catch handles.
                    await _vm.GetProcedures(services.Settings.Token, new Guid(services.Settings.PersonId));
                    HideLoader();
                    // The flag is cleared only after a successful fetch, so a failure leaves it
                    // true and the next appearance retries.
                    _vm.LoadScreen = false;
                }
            }
            catch (ApiException apiEx)
            {
                HideLoader();
                int status = (int)apiEx.StatusCode;
                // Only Unauthorized goes to HandleAPIException; any other status is logged and a
                // toast is shown.
                if (status == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(status);
                }
                else
                {
                    LogException(apiEx, "Procedures", "on item appearing get all procedures api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Procedures", "listview on appearing");
            }
        }
    }
}
