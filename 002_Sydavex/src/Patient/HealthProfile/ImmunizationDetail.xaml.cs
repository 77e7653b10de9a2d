/*
 * Shows one immunization record. The constructor takes the view model created by the XAML binding
 * context and stores the record id on it. Each appearance then decides whether to fetch that
 * record again through the view model, showing a loader meanwhile. When the view model flags a
 * return, a refresh message may go to an immunization list two pages down the stack. Unauthorized
 * API responses go to the shared handler, and other failures are logged and shown as a toast.
 */
using System;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.ViewModels;
using Sydavex.ViewModels.HealthProfile;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImmunizationDetail : BasePage
    {
        ImmunizationDetailViewModel _vm;
        public ImmunizationDetail(long immunizationId , bool userInd)
        {
            try
            {
                InitializeComponent();
                // The view model comes from the XAML, so this cast must follow
                // InitializeComponent; if that call throws, _vm stays unset.
                _vm = (ImmunizationDetailViewModel)this.BindingContext;
                _vm.ImmunizationId = immunizationId;

            }
            catch (Exception ex)
            {
                LogException(ex, "immunization-detail", "constructor");
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // When this page is on top of the navigation stack, the flag is cleared, so the
                // record is fetched on every such appearance; otherwise the already loaded data is
                // kept.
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
                    if (Navigation.NavigationStack.Count > 2)
                    {
                        // With three or more pages this is the page two below the top; for
                        // example, with four pages it is index 1.
                        Page page = Navigation.NavigationStack[Navigation.NavigationStack.Count - 3];
                        if (page != null)
                        {
                            if (page.GetType().FullName == typeof(ImmunizationList).FullName)
                            {
                                MessagingCenter.Send(((App)Application.Current), "RefreshImmunizationsScreen");
                            }
                        }
                    }
                    // Forces the fetch below after a return, whatever the stack check decided.
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;

                }

                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetImmunizationById(services.Settings.Token , _vm.ImmunizationId);
                    HideLoader();
                    _vm.HasScreenLoaded = true;
                    _vm.IsRedirectingBack = false;
                }
            }
            catch (ApiException ae)
            {
                HideLoader();
                var statusCode = (int)ae.StatusCode;
                // Only Unauthorized goes to the shared handler by status code; any other API
                // status is logged and shown as a toast.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(ae, "immunization detail", "get immunization by id api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "immunization detail", "immunization detail - on appearing");
            }


        }
    }
}
