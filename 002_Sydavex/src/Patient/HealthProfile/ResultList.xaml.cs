/*
 * Shows a list of the patient's results, fetching them through the view model's GetResults when
 * the page appears and opening a ResultDetail page when a row is tapped. The view model is the
 * binding context set up by the XAML. A HasScreenLoaded flag decides whether OnAppearing fetches
 * again. Unauthorized API responses go to HandleAPIException, other API errors are logged and
 * shown as a toast, and any other exception goes to HandleAsyncException.
 */
using Sydavex.Interfaces;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;


namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultList : BasePage
    {
        private ResultListViewModel _vm;
        public ResultList()
        {
            try
            {
                InitializeComponent();

                // The cast relies on the XAML having set a ResultListViewModel as BindingContext;
                // if this throws, _vm stays null.
                _vm = (ResultListViewModel)this.BindingContext;
                _vm.PageTitle = "Results";
                _vm.HasScreenLoaded = false;

                   
            }
            catch (Exception e)
            {
                this.LogException(e, "results list", "Constructor");
            }

        }
        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var resultObject = e.Item as Result;
                ((ListView)sender).SelectedItem = null;
                // UserInd == true turns a null flag into false.
                await this.Navigation.PushAsync(new ResultDetail(resultObject.EhrResultId.GetValueOrDefault(), resultObject.UserInd == true));
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "results","item tabbed event");
            }
        }
        protected override async void OnAppearing()
        {
            try
            {

                // Reloads when this page is on top of the navigation stack; otherwise the page
                // counts as already loaded.
                if (this.Id == this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }
                // A pending redirect-back forces one reload, and the flag is cleared so later
                // appearances do not repeat it.
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }
                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetResults(Settings.Token, Guid.Parse(Settings.PersonId));
                    HideLoader();
                    _vm.HasScreenLoaded = true;
                }
            }
            catch (ApiException ex)
            {
                // The loader is hidden first so it does not stay on screen after a failed fetch.
                HideLoader();
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(ex, "Results", "on item appearing get all results api call");
                    ShowToast();
                }
                
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Results", "listview on appearing");
            }
        }
        
        

    }
}
