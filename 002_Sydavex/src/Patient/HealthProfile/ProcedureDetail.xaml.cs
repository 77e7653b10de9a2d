/*
 * Shows a single procedure. The constructor stores the procedure id and clears two flags on the
 * view model that the XAML binding context provides. OnAppearing uses those flags and the
 * navigation stack to decide whether to fetch the procedure again. When the flow comes back
 * through IsRedirectingBack, it first tells a ProcedureList lower in the stack to refresh. A 401
 * API failure goes to HandleAPIException, and other API failures are logged and shown as a toast.
 */
using System;
using Sydavex.services;
using Sydavex.ViewModels.HealthProfile;
using Refit;
using Xamarin.Forms;

using Xamarin.Essentials;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    public partial class ProcedureDetail : BasePage
    {
        private ProcedureDetailViewModel vm;

        public ProcedureDetail(long procedureId, bool userInd)
        {
            try
            {
                InitializeComponent();
                // The XAML must set BindingContext to a ProcedureDetailViewModel; otherwise the
                // cast throws and the catch below handles it.
                vm = (ProcedureDetailViewModel)this.BindingContext;
                vm.ProcedureId = procedureId;
                vm.HasScreenLoaded = false;
                vm.IsRedirectingBack = false;

            }
            catch (Exception e)
            {

                LogException(e, "patient-detail", "constructor");
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // If this page is the top of the stack, the flag is cleared so the procedure loads
                // below; otherwise it is marked loaded and no fetch happens.
                if (this.Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    vm.HasScreenLoaded = false;
                }
                else
                {
                    vm.HasScreenLoaded = true;
                }

                if (vm.IsRedirectingBack)
                {
                    if (Navigation.NavigationStack.Count > 2)
                    {
                        // Index Count - 3 is two entries below the top, so for a stack of List,
                        // Detail, Edit it picks List.
                        var previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 3];
                        if (previousPage != null && previousPage.GetType().FullName == typeof(ProcedureList).FullName)
                        {
                            MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "RefreshProceduresScreen");
                        }
                    }
                    // Clearing the flag forces a reload so edits made on the later page show up
                    // here.
                    vm.HasScreenLoaded = false;
                    vm.IsRedirectingBack = false;
                }

                if (!(vm.HasScreenLoaded))
                {
                    ShowLoader();
                    await vm.GetProcedureById(Settings.Token, vm.ProcedureId);
                    HideLoader();
                    vm.HasScreenLoaded = true;
                    vm.IsRedirectingBack = false;
                }
            }
            catch (ApiException ex)
            {
                HideLoader();
                var statusCode = (int)ex.StatusCode;
                // Unauthorized returns right after HandleAPIException, so it is neither logged nor
                // toasted.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                    return;
                }

                LogException(ex, "procedure detail", "get procedure by id api call");
                ShowToast();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "procedure detail", "procedure detail - on appearing");
            }
        }

    }
}
