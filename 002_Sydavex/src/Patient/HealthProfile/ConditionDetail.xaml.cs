/*
 * Shows one health condition. The constructor puts the condition id on the view model that the
 * XAML binds to, and OnAppearing decides whether to fetch that condition again. Two view-model
 * flags steer that choice: HasScreenLoaded skips the fetch, while IsRedirectingBack forces a new
 * fetch and also sets the same flag on a ConditionList page deeper in the navigation stack. On an
 * API failure the loader is hidden, then the code either calls the unauthorized handler or logs
 * the error and shows a toast.
 */
using System;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.ViewModels.HealthProfile;
using Sydavex.ViewModels;
using Sydavex.Helpers;


namespace Sydavex.Patient.HealthProfile
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConditionDetail : BasePage
    {
        private ConditionDetailViewModel vm;

        public ConditionDetail(long conditionId, bool userInd)
        {
            try
            {

                InitializeComponent();

                // The view model is the BindingContext that InitializeComponent creates, so this
                // cast must come after that call.
                vm = (ConditionDetailViewModel)BindingContext;
                vm.ConditionId = conditionId;
                vm.HasScreenLoaded = false;
                vm.IsRedirectingBack = false;
            }
            catch (Exception ex)
            {
                LogException(ex, "conditon-detail", "constructor");
                ShowToast();
            }
        }

        protected async override void OnAppearing()
        {
            try
            {
                // When this page is on top of the stack, the flag is cleared and the condition is
                // fetched. Otherwise the fetch is skipped, unless a redirect clears the flag
                // again.
                if (Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    vm.HasScreenLoaded = false;                    
                }
                else
                {
                    vm.HasScreenLoaded = true;
                }
                if (vm.IsRedirectingBack)
                {
                    // Takes the page two below the top. For example, with five pages on the stack
                    // this reads index 2.
                    Page oPage = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3];

                    if ((oPage != null) && (oPage.GetType().FullName == typeof(ConditionList).FullName))
                    {
                        ((ConditionListViewModel)oPage.BindingContext).IsRedirectingBack = true;
                    }

                    vm.HasScreenLoaded = false;
                    vm.IsRedirectingBack = false;
                }
                if (!vm.HasScreenLoaded)
                {
                    ShowLoader();

                    await vm.GetConditionById(services.Settings.Token, vm.ConditionId);

                    HideLoader();

                    vm.HasScreenLoaded = true;
                    vm.IsRedirectingBack = false;
                }
            }            
            catch (ApiException httpRequestException)
            {
                int intStatusCode = (int)httpRequestException.StatusCode;

                HideLoader();
                // Only a 401 goes to HandleAPIException. Any other status code is logged and shown
                // as a toast.
                if (intStatusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(intStatusCode);
                }
                else
                {
                    LogException(httpRequestException, "condition-detail", "get condition by id api call");
                    ShowToast();
                }
            }
            catch (Exception exc)
            {
                HideLoader();
                await HandleAsyncException(exc, "condition-detail", "condition detail - on appearing");
            }
        }        
    }
}
