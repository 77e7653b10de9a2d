/*
 * A questionnaire page whose view model is taken from its binding context, reset in the
 * constructor, and loaded with questions for the chosen questionnaire type when the page appears.
 * OnAppearing uses the view model's HasScreenLoaded and BindingDataChanged flags to decide whether
 * to call the API or keep the current data. API failures with status 401 go to HandleAPIException.
 * Other errors are logged and reported to the user.
 */
using Sydavex.Helpers;
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using Rg.Plugins.Popup.Pages;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.Patient
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Questionnaire : BasePage
    {
        #region - Fields - 

        /// <summary>
        /// The view model that the XAML binds to; OnAppearing reads and writes its flags, so it
        /// must be set before the page appears.
        /// </summary>
        QuestionnaireTypeViewModel _vm;

        #endregion

        #region - Ctors -

        public Questionnaire(QuestionnaireType type)
        {
            try
            {
                 InitializeComponent();

                // The cast throws if the binding context is null or another type, and the catch
                // block below handles that.
                _vm = (QuestionnaireTypeViewModel)BindingContext;
                _vm.HasScreenLoaded = false;
                _vm.IsSectionTitleVisible = false;
                _vm.IsSaveButtonVisible = false;
                _vm.SectionTitle = string.Empty;
                // The page title is the type's description text, not its enum name.
                _vm.PageTitle = EnumHelper.GetDescription(type);
                _vm.SelectedQuestionnaireType = type;
                _vm.NoRecordFound = true;
            }
            catch (Exception ex)
            {
                HideLoader();
                LogException(ex, "questionnaire", "constructor");
                ShowToast();
            }
        }
        #endregion

        #region - Overridden Methods -

        protected override async void OnAppearing()
        {
            try
            {
                //Check whether popup is pushed on top of this page.
                Page currentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                // The page loads only when it is the last page in the navigation stack; any page
                // above it means the user is coming back, so the data is kept.
                if (Id == currentPage.Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }


                // When the bound data has changed, this skips one reload and clears the flag, so
                // the next appearance decides afresh.
                if (_vm.BindingDataChanged)
                {
                    _vm.HasScreenLoaded = true;
                    _vm.BindingDataChanged = false;
                }

                //If Screen is navigated from popup then no need to execute below code.
                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    // Guid.Parse throws a FormatException if the stored person id is not a GUID,
                    // which is caught by the general handler.
                    await _vm.GetQuestionBasedOnQuestionnaireType(Settings.Token, Guid.Parse(Settings.PersonId),  (byte)_vm.SelectedQuestionnaireType);
                    HideLoader();
                    _vm.HasScreenLoaded = true;
                }
            }
            catch (ApiException apiEx)
            {
                HideLoader();
                var statusCode = (int)apiEx.StatusCode;

                // A 401 goes to the shared handler instead of being logged and shown as a toast.
                if (statusCode == (int)HttpStatusCode.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(apiEx, "questionnaire", "get health questionnaire api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "questionnaire", "item onappearing - get health questionnaire api call");
            }
        }

        #endregion

        #region - Private Methods -

       
        /// <summary>
        /// Clearing the selection removes the highlight from the tapped row and lets the same row
        /// be tapped again.
        /// </summary>
        private void GroupedView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        #endregion
    }
}
