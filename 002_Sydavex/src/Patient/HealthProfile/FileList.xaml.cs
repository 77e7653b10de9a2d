/*
 * Shows a person's files in a list, loaded through the view model, and opens a detail page for a
 * tapped row. The constructor takes the view model from the XAML binding context and marks the
 * screen as not loaded. OnAppearing checks the navigation stack and the view model's
 * IsRedirectingBack flag to decide whether to call GetFiles again. Each failure hides the loader,
 * then logs or hands off to the base page's handlers.
 */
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
    public partial class FileList : BasePage
    {
        /// <summary>
        /// Cast from BindingContext in the constructor; if that cast fails, this stays null and the
        /// later handlers end in their catch blocks.
        /// </summary>
        private FileListViewModel _vm;

        public FileList()
        {
            try
            {
                //Initialize Component
                InitializeComponent();

                //Register view model
                _vm = (FileListViewModel)BindingContext;

                //Set Screen Title
                _vm.PageTitle = "Files";

                //Screen loading false by default
                _vm.HasScreenLoaded = false; 
            }
            catch (System.Exception ex)
            {
                LogException(ex, "Files list", "constructor");
            }
        }

        protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                EhrFile selectedFile = e.Item as EhrFile;
                ((ListView)sender).SelectedItem = null; //De-select the row
                // Comparing UserInd with true turns a null flag into false; EhrFileId.Value throws
                // on a null id, which lands in the catch.
                await Navigation.PushAsync(new FileDetail(selectedFile.EhrFileId.Value, selectedFile.UserInd == true));
            }
            catch (System.Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Files", "item tabbed event");
            }
        }

        protected override async void OnAppearing()
        {

            try
            {
                //If redirecting from other views
                //Stopping the re-calling of above code
                if (this.Id == Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id)
                {
                    // When this page is the top of the stack it is the page now shown, so the list
                    // is fetched; otherwise loading is skipped.
                    _vm.HasScreenLoaded = false;
                }
                else
                {
                    _vm.HasScreenLoaded = true;
                }

                //Return navigation event. Already loaded content
                if (_vm.IsRedirectingBack)
                {
                    // A return from another view forces a reload and clears the flag, so the next
                    // appearance goes back to the stack check alone.
                    _vm.HasScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }

                //Call listed api
                if (!_vm.HasScreenLoaded)
                {
                    ShowLoader();
                    await _vm.GetFiles(Settings.Token, System.Guid.Parse(Settings.PersonId));
                    HideLoader();
                    // Set only after GetFiles completes; if it throws, the flag stays false and
                    // the next appearance tries again.
                    _vm.HasScreenLoaded = true;
                }

            }
            catch (ApiException ex)
            {
                HideLoader();
                // A 401 status goes to HandleAPIException; every other status is logged and a
                // toast is shown.
                var code = (int)ex.StatusCode;
                switch (code)
                {
                    case (int)HttpStatusCodeEnums.Unauthorized:
                        HandleAPIException(code);
                        break;

                    default:
                        //Log API exception
                        LogException(ex, "Files", "on item appearing get all files api call");

                        //Show Some issues to user while loading data
                        ShowToast();

                        break;
                }
            }
            catch (System.Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Files", "listview on appearing");
            }
        }
    }
}
