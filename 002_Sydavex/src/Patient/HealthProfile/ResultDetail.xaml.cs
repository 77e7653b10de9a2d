/*
 * Shows one health-profile result. The constructor takes the view model that the XAML sets as
 * BindingContext and stores the result id in it. When userInd is true, it also shows a single Edit
 * menu item. Each time the page appears, it loads the result with the saved token and shows a
 * loader while it waits. A 401 goes to HandleAPIException, other API errors are logged and shown
 * as a toast, and any other exception goes to HandleAsyncException.
 */
using System;
using Sydavex.services;
using Sydavex.ViewModels.HealthProfile;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.Helpers;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultDetail
    {
        private ResultDetailViewModel _vm;

        public ResultDetail(long resultId, bool userInd)
        {
            try
            {
                InitializeComponent();
                // The XAML must set BindingContext to a ResultDetailViewModel, or this cast
                // throws.
                _vm = (ResultDetailViewModel)BindingContext;
                _vm.ResultId = resultId;

                if (userInd)
                {
                    var Edit = new ToolbarItem()
                    {
                        Text = "Edit",
                        Order = ToolbarItemOrder.Secondary,
                    };
                    Edit.Clicked += Item_Clicked;
                    // Clearing first removes any items declared in XAML, so Edit is the only one.
                    ToolbarItems.Clear();
                    ToolbarItems.Add(Edit);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "patient-detail", "constructor");
                ShowToast();
            }
        }

        async void Item_Clicked(object sender, EventArgs e)
        {
        }

        #region Life Cycle
        protected override async void OnAppearing()
        {
            try
            {
                ShowLoader();
                await _vm.GetResultById(Settings.Token, _vm.ResultId);
                // With no finally block, each catch below hides the loader itself.
                HideLoader();
            }
            catch (ApiException ex)
            {
                HideLoader();
                // The HttpStatusCode is cast to int so it can be compared with the app's enum
                // value.
                int statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                    return;
                }
                else
                {
                    LogException(ex, "result detail", "get result by id api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "result detail", "result detail - on appearing");
            }
        }

        #endregion

    }
}
