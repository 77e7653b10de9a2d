/*
 * Shows a paged, searchable provider list whose state lives in a ProviderBookListViewModel taken
 * from the page's BindingContext. Both constructors configure that view model and subscribe to the
 * "RenderProviderBookList" message. OnAppearing sends that message, and the handler reloads from
 * page 1 through GetProviderBookList. Scrolling to the last loaded row fetches the next page,
 * search input reloads from page 1, and tapping a row opens ProviderBookDetail. API errors follow
 * one pattern: hide the loader, pass a 401 to HandleAPIException, otherwise log and show a toast.
 */
using System;
using System.Threading.Tasks;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using Sydavex.Helpers;


namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProviderBook : BasePage
    {
        /// <summary>
        /// Holds every piece of list state the page uses: title, page number, page size, search
        /// text, loaded items and flags.
        /// </summary>
        ProviderBookListViewModel _vm;

        public ProviderBook()
        {
            InitializeComponent();
            // BindingContext is read only after InitializeComponent has loaded the XAML; anything
            // other than a ProviderBookListViewModel there throws InvalidCastException.
            _vm = (ProviderBookListViewModel)BindingContext;
            if (Device.RuntimePlatform == Device.Android)
            {
                searchPatientName.HeightRequest = Settings.SearchBarHeight;
            }

            _vm.PageTitle = "Provider Book";
            _vm.IsRedirectingBack = false;
            // A null PersonId is the only setting, besides the title, that separates this
            // constructor from the Guid one.
            _vm.PersonId = null;
            _vm.ProviderBookListHeight = 135;
            _vm.ProviderBookListPageNumber = 1;

            // Every render restarts at page 1, so a re-render requests the first page again rather
            // than the next one.
            MessagingCenter.Subscribe<App>(this, "RenderProviderBookList", async (sender) =>
            {
                try
                {
                    ShowLoader();
                    _vm.ProviderBookListPageNumber = 1;
                    await GetProviderBookList();
                    HideLoader();
                }
                catch (ApiException ex)
                {
                    HideLoader();
                    // The status code is cast to int so it can be compared with the
                    // HttpStatusCodeEnums value.
                    var statusCode = (int)ex.StatusCode;
                    if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {

                        // A 401 goes only to HandleAPIException and returns, so it is neither
                        // logged nor toasted.
                        HandleAPIException(statusCode);
                        return;
                    }

                    LogException(ex, "message", "OnAppearing event api calls");
                    ShowToast();
                }

                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "message", "OnAppearing event");
                }
            });
        }


        /// <summary>
        /// Same setup as the parameterless constructor, but titled "Provider Team" and carrying the
        /// given person's id into the view model.
        /// </summary>
        public ProviderBook(Guid personId)
        {
            InitializeComponent();
            _vm = (ProviderBookListViewModel)BindingContext;
            if (Device.RuntimePlatform == Device.Android)
            {
                searchPatientName.HeightRequest = Settings.SearchBarHeight;
            }

            _vm.PageTitle = "Provider Team";
            _vm.IsRedirectingBack = false;
            _vm.PersonId = personId;
            _vm.ProviderBookListHeight = 135;
            _vm.ProviderBookListPageNumber = 1;

            MessagingCenter.Subscribe<App>(this, "RenderProviderBookList", async (sender) =>
            {
                try
                {
                    ShowLoader();
                    _vm.ProviderBookListPageNumber = 1;
                    await GetProviderBookList();
                    HideLoader();
                }
                catch (ApiException ex)
                {
                    HideLoader();
                    var statusCode = (int)ex.StatusCode;
                    if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {

                        HandleAPIException(statusCode);
                        return;
                    }

                    LogException(ex, "message", "OnAppearing event api calls");
                    ShowToast();
                }

                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "message", "OnAppearing event");
                }
            });
        }

        protected async override void OnAppearing()
        {
            try
            {
                // The last entry of NavigationStack is the top page; when it is this page, the
                // loaded flag is cleared. An empty stack makes the index throw, which the catch
                // below handles.
                if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].Id == Id)
                {
                    _vm.HasProviderBookListScreenLoaded = false;
                }
                // The redirect flag is reset right after use, so it affects only one appearance.
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasProviderBookListScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }
                // The message is sent from a thread-pool task that is not awaited, so OnAppearing
                // returns before loading starts. Errors inside the handler are caught there, not
                // by this try.
                Task.Run(() =>
                {
                    MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "RenderProviderBookList");
                });
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Provider Book list", "item appearing");
            }
        }

        public async void OnProviderBookListItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                ((ListView)sender).SelectedItem = null;
                var item = e.Item as ProviderBookListResponse;
                // ProviderId is converted to a long for the detail page; a null item here lands in
                // the catch below.
                await Navigation.PushAsync(new ProviderBookDetail(Convert.ToInt64(item.ProviderId), item.Email, item.ProviderFullName), true);
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Provider Book list", "ProviderBookList list item tabbed event");
            }
        }

        public async void OnProviderBookListAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.ProviderBookList.Count == 0)
                {
                    return;
                }
                // Example with page size 20: on page 1 with 20 items, the row whose ProviderId
                // matches the last item's moves to page 2 and fetches it. If the last fetch left
                // fewer than page × size items, no further request is made.
                if (_vm.ProviderBookList.Count >= _vm.ProviderBookListPageNumber * _vm.ProviderBookListPageSize && ((ProviderBookListResponse)e.Item).ProviderId == _vm.ProviderBookList[_vm.ProviderBookList.Count - 1].ProviderId)
                {
                    _vm.ProviderBookListPageNumber++;
                    await GetProviderBookList();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Provider Book list", "on ProviderBookList lab item appearing");
            }
        }

        /// <summary>
        /// Each text change reloads page 1 with the current SearchText and then marks the screen as
        /// loaded.
        /// </summary>
        public async void OnSearchBarTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            try
            {
                _vm.ProviderBookListPageNumber = 1;
                await GetProviderBookList();
                _vm.HasProviderBookListScreenLoaded = true;
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Provider Book list", "ProviderBookList item search bar text changed");
            }
        }

        /// <summary>
        /// Shows the loader itself as well, then reloads page 1 for the current search text.
        /// </summary>
        async void SearchPatientName_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                ShowLoader();
                _vm.ProviderBookListPageNumber = 1;
                await GetProviderBookList();
                HideLoader();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Provider Book list", "ProviderBookList search button pressed");
            }
        }
        /// <summary>
        /// Sends the current page number, page size and search text to the view model. Only
        /// ApiException is caught here, so any other exception reaches the caller's catch.
        /// </summary>
        private async Task GetProviderBookList()
        {
            try
            {
                ShowLoader();
                await _vm.GetProviderBookList(_vm.ProviderBookListPageNumber, _vm.ProviderBookListPageSize, _vm.SearchText);
                HideLoader();
            }
            catch (ApiException ex)
            {
                HideLoader();
                var statusCode = (int)ex.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {

                    // On a 401 this returns without logging, matching the subscription handlers.
                    HandleAPIException(statusCode);
                    return;
                }
                LogException(ex, "Provider Book list", "ProviderBookList Provider Book lists api call");
                ShowToast();
            }

        }

        /// <summary>
        /// Resets to page 1 and fetches, like the search handlers but without their own loader or
        /// catch.
        /// </summary>
        private async Task LoadProviderBookList()
        {
            _vm.ProviderBookListPageNumber = 1;
            await GetProviderBookList();

        }
    }
}
