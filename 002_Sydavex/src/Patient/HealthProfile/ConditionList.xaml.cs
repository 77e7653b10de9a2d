/*
 * Page listing a patient's conditions: it loads them through its view model when shown and opens a
 * detail page for a tapped row. OnAppearing uses the navigation stack and a redirect flag to
 * decide whether to fetch, shows a loader around the call, and handles unauthorized API errors
 * apart from other failures.
 */
using System;
using System.Collections.Generic;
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
    public partial class ConditionList : BasePage
    {
        private ConditionListViewModel _vm;
        public ConditionList()
        {
            InitializeComponent();
            // The cast relies on the XAML setting BindingContext to a ConditionListViewModel.
            _vm = (ConditionListViewModel)BindingContext;
            _vm.PageTitle = "Conditions";
            _vm.HasScreenLoaded = false;
        }

        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {            
            try
            {
                // The selection is then cleared so that the same row can be tapped again.
                var item = e.Item as Models.Condition;
                ((ListView)sender).SelectedItem = null;

                await Navigation.PushAsync(new Patient.HealthProfile.ConditionDetail(item.EhrConditionId, item.UserInd == true));
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Condition list", "item tabbed event");
            }           
            
        }

        protected override async void OnAppearing()
        {
            try
            {
                // When this page is the top of the stack, the flag is cleared so the conditions
                // are fetched; otherwise it is set and no fetch happens.
                if (Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }

                // A redirect back forces one reload and resets the flag so later appearances
                // follow the stack check.
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }

                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetConditions(Settings.Token, Guid.Parse(Settings.PersonId));
                    HideLoader();
                    _vm.HasScreenLoaded = true;
                }
            }
            catch (ApiException ex) {
                HideLoader();
                // Unauthorized responses go to HandleAPIException; any other status is logged and
                // a toast is shown.
                if ((int)ex.StatusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException((int)ex.StatusCode);
                }
                else
                {
                    LogException(ex, "Conditions", "on item appearing get all conditions api call");
                    this.ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Conditions", "listview on appearing");
            }
            
        }
    }
}
