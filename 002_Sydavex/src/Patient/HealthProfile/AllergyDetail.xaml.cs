/*
 * Shows one allergy's details through the view model that the XAML sets as binding context. The
 * constructor stores the allergy id and clears both flags. On each appearance, the page decides
 * whether to fetch the allergy again. When returning through a redirect, it also flags the allergy
 * list page below so that page refreshes. A 401 API error goes to the shared handler; other errors
 * are logged and a toast is shown.
 */
using Sydavex.ViewModels.HealthProfile;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllergyDetail : BasePage
	{
		AllergyDetailViewModel _vm;
        public AllergyDetail(long allergyId, bool userInd)
        {
            try
            {
                InitializeComponent();
                // InitializeComponent creates the binding context from XAML, so it must run before
                // this cast.
                _vm = (AllergyDetailViewModel)BindingContext;
                _vm.AllergyId = allergyId;
                _vm.IsRedirectingBack = false;
                _vm.HasScreenLoaded = false;
            }
            catch (Exception ex)
            {
                LogException(ex, "allergy-detail", "constructor");
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // If this page is on top of the stack, it is marked for a reload; otherwise it is
                // treated as already loaded.
                if (this.Id == this.Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }
                if (_vm.IsRedirectingBack)
                {
                    // For a stack of [Home, AllergyList, Editor, AllergyDetail], Count is 4 and 4
                    // - 3 = 1, which is AllergyList.
                    var page = Navigation.NavigationStack[Navigation.NavigationStack.Count - 3];
                    if (page != null)
                        if (page.GetType().FullName == typeof(AllergyList).FullName)
                            ((AllergiesListViewModel)page.BindingContext).IsRedirectingBack = true;
                    // Clearing the flag forces the fetch below after a redirect.
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }
                if (!_vm.HasScreenLoaded)
                {
                    this.ShowLoader();
                    await _vm.GetAllergyById(services.Settings.Token,_vm.AllergyId);
                    _vm.HasScreenLoaded = true;
                    _vm.IsRedirectingBack = false;
                    this.HideLoader();
                }

            }
            catch (Refit.ApiException ex)
            {
                this.HideLoader();
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    this.HandleAPIException(statusCode);
                }
                else
                {
                    this.LogException(ex, "allergy detail", "get allergy by id api call");
                    this.ShowToast();
                }
            }
            catch(Exception ex)
            {
                // Hide the loader first so it does not stay on screen after the failure.
                HideLoader();
                await HandleAsyncException(ex, "allergy detail", "allergy detail - on appearing");
            }
        }
    }
}
