/*
 * Shows the details of one history record. The constructor takes the view model from the page's
 * BindingContext and stores the record id. OnAppearing uses the navigation stack and the view
 * model's redirect flag to decide whether to fetch the record again, then loads it with the saved
 * token. Any unauthorized API error goes to HandleAPIException, other API errors are logged and
 * shown as a toast, and all other errors go to HandleAsyncException.
 */
using System;
using Refit;

using Xamarin.Forms;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    public partial class HistoryDetail : BasePage
    {
        private ViewModels.HealthProfile.HistoryDetailViewModel _vm;
        public HistoryDetail(long historyId, bool userInd)
        {
            try
            {
                InitializeComponent();
                // BindingContext is set during InitializeComponent, so this cast must come after
                // that call.
                _vm = (ViewModels.HealthProfile.HistoryDetailViewModel)BindingContext;
				_vm.HistoryId = historyId;
            }
            catch (Exception ex)
            {
                LogException(ex, "history-detail", "constructor");
                ShowToast();
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // When this page is the top of the stack, the record is marked as not loaded so it
                // is fetched again below.
                if (this.Id == this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1].Id)
                {
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }

                if (_vm.IsRedirectingBack)
                {

                    // This reads the page two entries below the top of the stack. If that page is
                    // the history list, it is flagged to redirect back as well, and this page is
                    // forced to reload.
                    var page = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3];

                    if (page != null && page.GetType().FullName == typeof(HistoryList).FullName)
                    {
                        ((ViewModels.HistoryListViewModel)page.BindingContext).IsRedirectingBack = true;
                    }
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }




                // The loader wraps the fetch. Afterwards the flags are reset, so a later
                // appearance reloads only when the checks above clear HasScreenLoaded again.
                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetHistoryById(services.Settings.Token, _vm.HistoryId);
                    _vm.HasScreenLoaded = true;
                    _vm.IsRedirectingBack = false;
                    HideLoader();
                }
            }
            catch (ApiException ex)
            {
                HideLoader();
				int statusCode = (int)ex.StatusCode;
				// Only a 401 status goes to HandleAPIException.
				if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
				{
					HandleAPIException(statusCode);
				}else{
				LogException(ex, "history detail", "get history by id api call");
                ShowToast();
				}
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "history detail", "history detail - on appearing");
            }
        }
    }
}
