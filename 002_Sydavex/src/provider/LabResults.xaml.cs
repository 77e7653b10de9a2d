/*
 * Shows a provider's lab and report results in two tabs, pending review and reviewed, with an
 * order-type filter, a patient-name search and page-by-page loading as the user scrolls. The whole
 * view is built in code by InitializeComponent and bound to an EhrLabResultViewModel, which holds
 * the shared state: page numbers, filters, the loaded flags of each tab and which tab is visible.
 * Each constructor subscribes to one MessagingCenter message, and OnAppearing sends the message
 * that matches how the page was built. That handler resets the selected tab to page 1 and fetches
 * it. Tab clicks fetch only when the tab's HasPendingScreenLoaded or HasReviewedScreenLoaded flag
 * is false, and several handlers clear the other tab's flag so that tab is fetched again on its
 * next click.
 */
using Sydavex.Helpers;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using CardView;
using Newtonsoft.Json;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabResults : BasePage
    {
        /// <summary>
        /// View model that InitializeComponent creates as BindingContext. It has to be cast after
        /// InitializeComponent has run, and every handler keeps paging, filter and visibility state
        /// in it rather than in fields of the page.
        /// </summary>
        EhrLabResultViewModel _vm;
        /// <summary>
        /// Decides which list the render handlers, the search button and the search text handler
        /// fetch, and which loaded flag the picker handler clears. Only the tab buttons and the
        /// constructors set it.
        /// </summary>
        public LabResultStatus SelectedTab { get; set; }
        /// <summary>
        /// Lists results that are not tied to one person. The page opens on the pending tab and
        /// listens for "RenderLabResults", which OnAppearing sends when PersonId is null and the
        /// tab constructor was not used.
        /// </summary>
        public LabResults()
        {
            InitializeComponent();
            _vm = (EhrLabResultViewModel)BindingContext;
            // Only on Android does the search bar take its height from Settings. Other platforms
            // keep the bar's own height.
            if(Device.RuntimePlatform == "Android")
                searchPatientName.HeightRequest = Settings.SearchBarHeight;
            _vm.PageTitle = "Lab and Reports";
            _vm.IsRedirectingBack = false;
            // GetLabs is async void, so the constructor goes on without waiting. The picker's
            // items appear only after the order types come back from the server.
            GetLabs();
            _vm.PersonId = null;
            _vm.OrderTypeId = null;
            // Gives both lists a fixed HeightRequest through the binding set in
            // CreateLabResultsList. The person constructor uses -1 instead.
            _vm.PendingItemsListHeight = 135;
            _vm.ReviewedItemsListHeight = 135;
            // Only the pending page number is reset here. The reviewed page number is set to 1
            // when that tab is first clicked or rendered.
            _vm.PendingItemPageNumber = 1;
            SelectedTab = LabResultStatus.PendingReview;

            // The handler fetches only the tab that is currently selected, from page 1, and leaves
            // the other tab's loaded flag as it is. ShowLoader here wraps the loader calls that
            // the fetch helpers make themselves.
            MessagingCenter.Subscribe<App>(this, "RenderLabResults", async (sender) =>
            {
                try
                {
                    ShowLoader();
                    // A SelectedTab that is neither value fetches nothing, but the loader is still
                    // shown and then hidden.
                    if (SelectedTab == LabResultStatus.PendingReview)
                    {
                        _vm.PendingItemPageNumber = 1;
                        await GetPendingLabResults();
                    }
                    else if (SelectedTab == LabResultStatus.Reviewed)
                    {
                        _vm.ReviewedItemPageNumber = 1;
                        await GetReviewedLabResults();
                    }
                    
                    HideLoader();
                }
                catch (ApiException exc)
                {
                    HideLoader();
                    int statusCode = (int)exc.StatusCode;
                    if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {
                        HandleAPIException(statusCode);
                    }
                    else
                    {
                        LogException(exc, "message", "OnAppearing event api calls");
                        ShowToast();
                    }
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "message", "OnAppearing event");
                }
            });


        }

        /// <summary>
        /// Opens the page on the tab given by the caller, for results not tied to a person. Page
        /// numbers are not set here; the RenderSelectedTabLabResults handler resets the selected
        /// tab to page 1 before it fetches.
        /// </summary>
        public LabResults(LabResultStatus selectedTab)
        {
            InitializeComponent();
            SelectedTab = selectedTab;
            GetLabs();
            // This cast follows GetLabs. GetLabs awaits the server before touching _vm, so _vm
            // is assigned by then.
            _vm = (EhrLabResultViewModel)BindingContext;
            _vm.PersonId = null;
            _vm.OrderTypeId = null;
            _vm.PageTitle = "Lab and Reports";
            _vm.IsRedirectingBack = false;
            _vm.PendingItemsListHeight = 135;
            _vm.ReviewedItemsListHeight = 135;
            // This flag makes OnAppearing send "RenderSelectedTabLabResults" rather than
            // "RenderLabResults", but only while PersonId stays null.
            _vm.IsSelectedTabConstructorCall = true;
            // Does the same work as the default constructor's handler under its own message name,
            // so the message sent from OnAppearing reaches the handler registered by the
            // constructor that built this page.
            MessagingCenter.Subscribe<App>(this, "RenderSelectedTabLabResults", async (sender) =>
            {
                try
                {
                    ShowLoader();
                    if (SelectedTab == LabResultStatus.PendingReview)
                    {
                        _vm.PendingItemPageNumber = 1;
                        await GetPendingLabResults();
                    }
                    else if (SelectedTab == LabResultStatus.Reviewed)
                    {
                        _vm.ReviewedItemPageNumber = 1;
                        await GetReviewedLabResults();
                    }

                    HideLoader();
                }
                catch (ApiException exc)
                {
                    HideLoader();
                    int statusCode = (int)exc.StatusCode;
                    if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {
                        HandleAPIException(statusCode);
                    }
                    else
                    {
                        LogException(exc, "message", "OnAppearing event api calls");
                        ShowToast();
                    }
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "message", "OnAppearing event");
                }
            });
        }

        /// <summary>
        /// Lists the results of one patient. inPatientStatus picks the title: 0 gives the general
        /// title, 1 the inpatient title and 2 the outpatient title. Any other value leaves
        /// PageTitle as the view model had it.
        /// </summary>
        public LabResults(Guid personId, short inPatientStatus = 0)
        {
            InitializeComponent();
            GetLabs();
            _vm = (EhrLabResultViewModel)BindingContext;
            // A non-null PersonId makes OnAppearing send "RenderPersonDetailLabResults", and the
            // same value is passed into every pending and reviewed fetch.
            _vm.PersonId = personId;
            _vm.OrderTypeId = null;
            _vm.InPatientStatus = inPatientStatus;
            switch (inPatientStatus)
            {
                case 0:
                    _vm.PageTitle = "Lab and Reports";
                    break;
                case 1:
                    _vm.PageTitle = "Inpatient Records and Reports";
                    break;
                case 2:
                    _vm.PageTitle = "Outpatient Lab and Reports";
                    break;
            }
            _vm.IsRedirectingBack = false;
            _vm.PendingItemPageNumber = 1;
            // -1 is the default HeightRequest in Xamarin.Forms and means no height is requested,
            // so both lists size themselves here instead of using the fixed 135.
            _vm.PendingItemsListHeight = -1;
            _vm.ReviewedItemsListHeight = -1;
            // The search layout binds its visibility to IsPendingResultsSearchBarVisible, so this
            // hides the patient-name search for the single-person list.
            _vm.IsPendingResultsSearchBarVisible = false;
            _vm.IsReviewedResultsSearchBarVisible = false;
            SelectedTab = LabResultStatus.PendingReview;
            MessagingCenter.Subscribe<App>(this, "RenderPersonDetailLabResults", async (sender) =>
            {
                try
                {
                    ShowLoader();
                    if (SelectedTab == LabResultStatus.PendingReview)
                    {
                        _vm.PendingItemPageNumber = 1;
                        await GetPendingLabResults();
                    }
                    else if (SelectedTab == LabResultStatus.Reviewed)
                    {
                        _vm.ReviewedItemPageNumber = 1;
                        await GetReviewedLabResults();
                    }
                    
                    HideLoader();
                }
                catch (ApiException exc)
                {
                    HideLoader();
                    int statusCode = (int)exc.StatusCode;
                    if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                    {
                        HandleAPIException(statusCode);
                    }
                    else
                    {
                        LogException(exc, "message", "OnAppearing event api calls");
                        ShowToast();
                    }
                }
                catch (Exception ex)
                {
                    HideLoader();
                    await HandleAsyncException(ex, "message", "OnAppearing event");
                }
            });
        }

        /// <summary>
        /// Runs when an order type is chosen. Both lists are fetched again from page 1 with the new
        /// OrderTypeId; the reviewed fetch does not show its own loader. Before the fetch, the flag
        /// of the tab not shown is cleared, and afterwards the shown tab's flag is set, so
        /// switching tabs fetches the other list once more.
        /// </summary>
        private async void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;

                // SelectedIndex is -1 when nothing is selected, for example after ItemsSource has
                // been replaced, so there is no item to read.
                if (selectedIndex != -1)
                {
                    // ItemsSource is the OrderTypes list bound in InitializeComponent, so each
                    // item is an OrderType that GetLabs built.
                    OrderType order = (OrderType)picker.ItemsSource[selectedIndex];
                    if (order != null)
                    {
                        // Id 0 is the "All" entry that GetLabs puts first. It becomes a null
                        // OrderTypeId, which the fetches receive as "no type filter".
                        if (order.OrdersTypeId == 0)
                        {
                            _vm.OrderTypeId = null;
                        }
                        else
                        {
                            _vm.OrderTypeId = order.OrdersTypeId;
                        }
                        _vm.FilterType = order.OrdersTypeName;
                        if (SelectedTab == LabResultStatus.PendingReview)
                        {
                            _vm.HasReviewedScreenLoaded = false;
                        }
                        else
                        {
                            _vm.HasPendingScreenLoaded = false;
                        }
                        _vm.PendingItemPageNumber = 1;
                        _vm.ReviewedItemPageNumber = 1;
                        await GetPendingLabResults();
                        // false only skips ShowLoader. GetReviewedLabResults still calls
                        // HideLoader when it finishes.
                        await GetReviewedLabResults(false);

                        if (SelectedTab == LabResultStatus.PendingReview)
                        {
                            _vm.HasPendingScreenLoaded = true;
                        }
                        else
                        {
                            _vm.HasReviewedScreenLoaded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "pending item lab filter selected event");
            }
        }

        /// <summary>
        /// Runs each time the page appears. It clears loaded flags when needed, asks the matching
        /// subscription to render the selected tab, and sets which tab's controls are visible.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                // The last entry of NavigationStack is the top page. When it has this page's Id,
                // both flags are cleared so the next tab click fetches fresh data.
                var topPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                if (topPage.Id == Id)
                {
                    _vm.HasPendingScreenLoaded = false;
                    _vm.HasReviewedScreenLoaded = false;
                }
                // IsRedirectingBack also clears both flags, and it is reset to false so it takes
                // effect on one appearance only.
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasPendingScreenLoaded = false;
                    _vm.HasReviewedScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }
                // The render message is posted to the main thread and is not awaited. The tab
                // visibility below is therefore set before the fetch finishes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    App app = (App)App.Current;
                    // PersonId is checked before IsSelectedTabConstructorCall. Each branch sends
                    // the one message name that the constructor building this page subscribed to.
                    if (_vm.PersonId != null)
                    {
                        MessagingCenter.Send<App>(app, "RenderPersonDetailLabResults");
                    }
                    else if (_vm.IsSelectedTabConstructorCall)
                    {
                        MessagingCenter.Send<App>(app, "RenderSelectedTabLabResults");
                    }
                    else
                    {
                        MessagingCenter.Send<App>(app, "RenderLabResults");
                    }
                });
                // The visibility pair controls which tab buttons, list and empty state are shown.
                // Any SelectedTab other than PendingReview shows the reviewed tab.
                if (SelectedTab == LabResultStatus.PendingReview)
                {
                    _vm.IsPendingTabVisible = true;
                    _vm.IsReviewedTabVisible = false;
                }
                else
                {
                    _vm.IsReviewedTabVisible = true;
                    _vm.IsPendingTabVisible = false;
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "item appearing");
            }
        }
        /// <summary>
        /// Opens the detail page for the tapped pending row, passing its EhrLabId and the enum name
        /// "PendingReview" as a string. If the item is not an EhrLabRecordListViewModel, model is
        /// null, and the exception from reading EhrLabId goes to the catch block.
        /// </summary>
        public async void OnPendingListItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return; // has been set to null, do not 'process' tapped event
                }
                ((ListView)sender).SelectedItem = null; // de-select the row
                var model = e.Item as EhrLabRecordListViewModel;
                await Navigation.PushAsync(new LabResultDetail(model.EhrLabId, LabResultStatus.PendingReview.ToString()), true);
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "pending list item tabbed event");
            }
        }
        /// <summary>
        /// Same as the pending tap handler, but passes "Reviewed" as the status string.
        /// </summary>
        public async void OnReviewedListItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return; // has been set to null, do not 'process' tapped event
                }
                ((ListView)sender).SelectedItem = null; // de-select the row
                var model = e.Item as EhrLabRecordListViewModel;
                await Navigation.PushAsync(new LabResultDetail(model.EhrLabId, LabResultStatus.Reviewed.ToString()), true);
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "reviewed list item tabbed event");
            }
        }

        /// <summary>
        /// Loads the next page when the last loaded row scrolls into view. An empty list returns
        /// early, so the index expression below never reads element -1.
        /// </summary>
        public async void OnPendingItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.PendingLabResults.Count == 0)
                    return;
                // Example with a page size of 20: on page 1 with 20 rows, the 20th row appearing
                // moves to page 2 and fetches it. If only 12 rows had come back, 12 >= 20 fails
                // and no more pages are requested. Comparing EhrLabId with the last row's id
                // limits the request to the bottom row.
                if (_vm.PendingLabResults.Count >= _vm.PendingItemPageNumber * _vm.PendingItemPageSize
            && ((EhrLabRecordListViewModel)e.Item).EhrLabId == _vm.PendingLabResults[_vm.PendingLabResults.Count - 1].EhrLabId)
                {
                    _vm.PendingItemPageNumber++;
                    await GetPendingLabResults();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "on pending lab item appearing");
            }
        }
        /// <summary>
        /// The reviewed list uses the same paging rule, with its own page number, page size and
        /// collection.
        /// </summary>
        public async void OnReviewedItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.ReviewedLabResults.Count == 0)
                    return;
                if (_vm.ReviewedLabResults.Count >= _vm.ReviewedItemPageNumber * _vm.ReviewedItemPageSize
            && ((EhrLabRecordListViewModel)e.Item).EhrLabId == _vm.ReviewedLabResults[_vm.ReviewedLabResults.Count - 1].EhrLabId)
                {
                    _vm.ReviewedItemPageNumber++;
                    await GetReviewedLabResults();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "on reviewed lab item appearing");
            }
        }
        /// <summary>
        /// Fires on every text change but acts only when the text becomes null or empty, that is,
        /// when the search is cleared. It then reloads the selected tab from page 1 and clears the
        /// other tab's flag. Typing a name does not search by itself;
        /// SearchPatientName_SearchButtonPressed does.
        /// </summary>
        public async void OnSearchBarTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            try
            {
                if (SelectedTab == LabResultStatus.PendingReview && string.IsNullOrEmpty(textChangedEventArgs.NewTextValue) == true)
                {
                    _vm.PendingItemPageNumber = 1;
                    _vm.HasReviewedScreenLoaded = false;
                    await GetPendingLabResults();
                    _vm.HasPendingScreenLoaded = true;
                }
                else if (SelectedTab == LabResultStatus.Reviewed && string.IsNullOrEmpty(textChangedEventArgs.NewTextValue) == true)
                {
                    _vm.ReviewedItemPageNumber = 1;
                    _vm.HasPendingScreenLoaded = false;
                    await GetReviewedLabResults();
                    _vm.HasReviewedScreenLoaded = true;
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "pending item search bar text changed");
            }
        }

        /// <summary>
        /// Same clear-to-reload rule as OnSearchBarTextChanged, but for the reviewed tab only.
        /// </summary>
        public async void OnReviewedSearchBarTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            try
            {
                if (SelectedTab == LabResultStatus.Reviewed && string.IsNullOrEmpty(textChangedEventArgs.NewTextValue) == true)
                {
                    _vm.ReviewedItemPageNumber = 1;
                    _vm.HasPendingScreenLoaded = false;
                    await GetReviewedLabResults();
                    _vm.HasReviewedScreenLoaded = true;
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "reviewed item search bar text changed");
            }
        }

        /// <summary>
        /// SelectedTab is set before the try, so it changes even when the fetch fails. The list is
        /// fetched only when the pending flag is false. Visibility switches after the await, so the
        /// tab changes once its data has arrived.
        /// </summary>
        private async void BtnTabPending_Clicked(object sender, EventArgs e)
        {
            SelectedTab = LabResultStatus.PendingReview;
            try
            {
                if (!_vm.HasPendingScreenLoaded)
                {
                    ShowLoader();
                    _vm.PendingItemPageNumber = 1;
                    await GetPendingLabResults();
                    _vm.HasPendingScreenLoaded = true;
                    HideLoader();
                }
                _vm.IsPendingTabVisible = true;
                _vm.IsReviewedTabVisible = false;
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "pending tab clicked");
            }
        }

        /// <summary>
        /// Reviewed version of the pending tab click, using HasReviewedScreenLoaded and the
        /// reviewed page number.
        /// </summary>
        private async void BtnTabReviewed_Clicked(object sender, EventArgs e)
        {
            SelectedTab = LabResultStatus.Reviewed;
            try
            {
                if (!_vm.HasReviewedScreenLoaded)
                {
                    ShowLoader();
                    _vm.ReviewedItemPageNumber = 1;
                    await GetReviewedLabResults();
                    _vm.HasReviewedScreenLoaded = true;
                    HideLoader();
                }
                _vm.IsReviewedTabVisible = true;
                _vm.IsPendingTabVisible = false;
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "reviewed tab clicked");
            }
        }

        /// <summary>
        /// Fetches the selected tab from page 1 with SearchedPatientName, which is bound two-way to
        /// the search bar text. It then clears the other tab's flag, so that list is fetched with
        /// the same name the next time its tab is clicked.
        /// </summary>
        private async void SearchPatientName_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                ShowLoader();
                if (SelectedTab == LabResultStatus.PendingReview)
                {
                    _vm.PendingItemPageNumber = 1;
                    await GetPendingLabResults();
                    _vm.HasReviewedScreenLoaded = false;
                }
                else if (SelectedTab == LabResultStatus.Reviewed)
                {
                    _vm.ReviewedItemPageNumber = 1;
                    await GetReviewedLabResults();
                    _vm.HasPendingScreenLoaded = false;
                }
                HideLoader();
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "search button pressed");
            }
        }
        /// <summary>
        /// Fills the picker's OrderTypes from the server. It is async void, so callers cannot await
        /// it; each failure is handled inside, with an unauthorized status going to
        /// HandleAPIException.
        /// </summary>
        public async void GetLabs()
        {
            try
            {
                // The "All" entry with id 0 always comes first, ahead of the server's types;
                // OnPickerSelectedIndexChanged turns id 0 back into a null filter.
                var orderTypeList = new List<OrderType> { new OrderType { OrdersTypeId = 0, OrdersTypeName = "All", OrdersTypeCode = "All" } };

                ISydavexApi api = App.SydavexApi;
                List<OrderType> response = null;

                // On Android the call runs on a background task. It is awaited, so its exceptions
                // reach the catch blocks below, and _vm.OrderTypes is assigned back on the UI
                // thread.
                if (Device.RuntimePlatform == "Android")
                {
                    await Task.Run(async () =>
                    {
                        response = await api.GetLabTypes(Settings.Token);
                    });
                }
                else
                {
                    response = await api.GetLabTypes(Settings.Token);
                }
                // A null response leaves OrderTypes unassigned, so the picker keeps its earlier
                // items. When the server returns two types, the list holds three, with "All" at
                // index 0.
                if (response != null)
                {
                    orderTypeList.AddRange(response);
                    _vm.OrderTypes = orderTypeList;
                }

            }
            catch (ApiException exc)
            {
                HideLoader();
                int statusCode = (int)exc.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(exc, "notification", "get labs api call");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "GetLabs call");
            }
        }


        /// <summary>
        /// Fetches one page of pending results, passing the page number, page size, PersonId,
        /// OrderTypeId and SearchedPatientName held in _vm. Only ApiException is caught here;
        /// anything else goes to the caller's catch block, which is why every caller calls
        /// HideLoader there.
        /// </summary>
        private async Task GetPendingLabResults()
        {
            try
            {
                ShowLoader();
                await _vm.GetPendingLabResults(_vm.PendingItemPageNumber, _vm.PendingItemPageSize, _vm.PersonId, _vm.OrderTypeId, _vm.SearchedPatientName);
                HideLoader();
            }
            catch (ApiException exc)
            {
                HideLoader();
                int statusCode = (int)exc.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(exc, "Lab result", "pending lab results api call");
                    ShowToast();
                }
            }
        }

        /// <summary>
        /// showLoader false skips ShowLoader but still ends with HideLoader. Error handling is the
        /// same as GetPendingLabResults.
        /// </summary>
        private async Task GetReviewedLabResults(bool showLoader = true)
        {
            try
            {
                if (showLoader)
                    ShowLoader();
                await _vm.GetReviewedLabResults(_vm.ReviewedItemPageNumber, _vm.ReviewedItemPageSize, _vm.PersonId, _vm.OrderTypeId, _vm.SearchedPatientName);
                HideLoader();
            }
            catch (ApiException exc)
            {
                HideLoader();
                int statusCode = (int)exc.StatusCode;
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(exc, "Lab result", "reviewed lab results api call");
                    ShowToast();
                }
            }
        }


        /// <summary>
        /// Resets the reviewed page number to 1 and then fetches, so the reviewed list restarts
        /// from its first page.
        /// </summary>
        private async Task LoadReviewedLabResults()
        {
            _vm.ReviewedItemPageNumber = 1;
            await GetReviewedLabResults();
        }

        /// <summary>
        /// Resets the pending page number to 1 and then fetches, so the pending list restarts from
        /// its first page.
        /// </summary>
        private async Task LoadPendingLabResults()
        {
            _vm.PendingItemPageNumber = 1;
            await GetPendingLabResults();
        }

        /// <summary>
        /// Handler of the Filter toolbar item. The picker is created with IsVisible false, so
        /// focusing it is how this button brings up the order type choice.
        /// </summary>
        public void loadLabTypeFilter(object sender, EventArgs e)
        {
            itemsPicker.Focus();
        }

        /// <summary>
        /// The P buttons show while IsPendingTabVisible is true and the R buttons while
        /// IsReviewedTabVisible is true. Each column holds one button of each pair, so the selected
        /// style seems to move when the visible pair changes.
        /// </summary>
        private Button btnTabPendingP;
        private Button btnTabReviewedP;
        private Button btnTabPendingR;
        private Button btnTabReviewedR;
        private ExtendedSearchBar searchPatientName;
        private Picker itemsPicker;
        private ListView PendingLabResultView;
        private ListView ReviewedLabResultView;

        /// <summary>
        /// Builds the page in code and sets a new EhrLabResultViewModel as BindingContext, which
        /// the constructors then cast into _vm. From top to bottom the root holds: tab buttons,
        /// patient search, hidden picker, pending list, pending empty state, reviewed list,
        /// reviewed empty state. Each list's rows come from a DataTemplate whose loader calls back
        /// into this page.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("IsVisibleConverter", new IsVisibleConverter());

            SetBinding(TitleProperty, new Binding("PageTitle", BindingMode.OneWay));
            NavigationPage.SetBackButtonTitle(this, "Back");
            BindingContext = new EhrLabResultViewModel();

            var filterItem = new ToolbarItem
            {
                Text = "Filter",
                Icon = "Filter",
                Order = ToolbarItemOrder.Primary
            };
            filterItem.Clicked += loadLabTypeFilter;
            ToolbarItems.Add(filterItem);

            var rootLayout = new StackLayout { Spacing = 0 };

            // Tab bar: one pair of buttons per selected tab
            var tabGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            btnTabPendingP = CreateTabButton("Pending", 0, "button_topTabBarSelected", "IsPendingTabVisible");
            btnTabPendingP.Clicked += BtnTabPending_Clicked;
            tabGrid.Children.Add(btnTabPendingP);

            btnTabReviewedP = CreateTabButton("Reviewed", 1, "button_topTabBarUnselected", "IsPendingTabVisible");
            btnTabReviewedP.Clicked += BtnTabReviewed_Clicked;
            tabGrid.Children.Add(btnTabReviewedP);

            btnTabPendingR = CreateTabButton("Pending", 0, "button_topTabBarUnselected", "IsReviewedTabVisible");
            btnTabPendingR.Clicked += BtnTabPending_Clicked;
            tabGrid.Children.Add(btnTabPendingR);

            btnTabReviewedR = CreateTabButton("Reviewed", 1, "button_topTabBarSelected", "IsReviewedTabVisible");
            btnTabReviewedR.Clicked += BtnTabReviewed_Clicked;
            tabGrid.Children.Add(btnTabReviewedR);

            rootLayout.Children.Add(tabGrid);

            // Patient search
            var searchLayout = new StackLayout { Spacing = 0 };
            searchLayout.SetBinding(IsVisibleProperty, new Binding("IsPendingResultsSearchBarVisible"));

            searchPatientName = new ExtendedSearchBar
            {
                Placeholder = "Enter Patient's name",
                TextColor = Color.FromRgb(142, 142, 147),
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(10) : default(Thickness)
            };
            searchPatientName.SetBinding(SearchBar.TextProperty, new Binding("SearchedPatientName", BindingMode.TwoWay));
            searchPatientName.TextChanged += OnSearchBarTextChanged;
            searchPatientName.SearchButtonPressed += SearchPatientName_SearchButtonPressed;
            searchPatientName.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text"));
            searchLayout.Children.Add(searchPatientName);
            rootLayout.Children.Add(searchLayout);

            // Order type picker
            itemsPicker = new Picker
            {
                IsVisible = false,
                Title = "Select Order Type",
                ItemDisplayBinding = new Binding("OrdersTypeName"),
                Margin = new Thickness(0)
            };
            itemsPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("OrderTypes", BindingMode.TwoWay));
            itemsPicker.SelectedIndexChanged += OnPickerSelectedIndexChanged;
            itemsPicker.SetValue(iOSSpecific.Picker.UpdateModeProperty, iOSSpecific.UpdateMode.WhenFinished);
            rootLayout.Children.Add(itemsPicker);

            // Pending results
            var pendingContainer = CreateTabContainer("IsPendingTabVisible");
            PendingLabResultView = CreateLabResultsList("PendingLabResults", "RefeshPendingLabResults", "IsPendingResultRefreshing", "PendingItemsListHeight", "PendingItemsFilteredText");
            PendingLabResultView.ItemAppearing += OnPendingItemAppearing;
            PendingLabResultView.ItemTapped += OnPendingListItemTabbed;

            var pendingTemplate = new DataTemplate();
            var pendingTemplateLoader = new PendingLabResultTemplate
            {
                parentValues = new object[] { pendingTemplate, PendingLabResultView, pendingContainer, rootLayout, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)pendingTemplate).LoadTemplate = pendingTemplateLoader.LoadDataTemplate;
            PendingLabResultView.ItemTemplate = pendingTemplate;

            pendingContainer.Children.Add(PendingLabResultView);
            rootLayout.Children.Add(pendingContainer);
            rootLayout.Children.Add(CreateEmptyState("IsPendingTabVisible", "NoPendingLabRecord"));

            // Reviewed results
            var reviewedContainer = CreateTabContainer("IsReviewedTabVisible");
            ReviewedLabResultView = CreateLabResultsList("ReviewedLabResults", "RefeshReviewedLabResults", "IsReviewedResultRefreshing", "ReviewedItemsListHeight", "ReviewedItemsFilteredText");
            ReviewedLabResultView.ItemAppearing += OnReviewedItemAppearing;
            ReviewedLabResultView.ItemTapped += OnReviewedListItemTabbed;

            var reviewedTemplate = new DataTemplate();
            var reviewedTemplateLoader = new ReviewedLabResultTemplate
            {
                parentValues = new object[] { reviewedTemplate, ReviewedLabResultView, reviewedContainer, rootLayout, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)reviewedTemplate).LoadTemplate = reviewedTemplateLoader.LoadDataTemplate;
            ReviewedLabResultView.ItemTemplate = reviewedTemplate;

            reviewedContainer.Children.Add(ReviewedLabResultView);
            rootLayout.Children.Add(reviewedContainer);
            rootLayout.Children.Add(CreateEmptyState("IsReviewedTabVisible", "NoReviewedLabRecord"));

            Content = rootLayout;
        }

        /// <summary>
        /// Looks up a resource in the page's own dictionary first and then in the application's.
        /// The page dictionary holds only IsVisibleConverter, so style and color keys come from the
        /// application.
        /// </summary>
        private object StaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Places a tab button in row 0 of the given column. Two buttons share each column, and the
        /// bound visibility flag decides which of them shows.
        /// </summary>
        private Button CreateTabButton(string text, int column, string styleKey, string visibilityPath)
        {
            var button = new Button
            {
                Padding = new Thickness(0, 12, 0, 11),
                VerticalOptions = LayoutOptions.Center,
                Text = text,
                CornerRadius = 0,
                BorderRadius = 0,
                Style = (Style)StaticResource(styleKey),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(button, 0);
            Grid.SetColumn(button, column);
            // The two-way binding writes a change to IsVisible back to the view model flag that
            // controls the tab.
            button.SetBinding(IsVisibleProperty, new Binding(visibilityPath, BindingMode.TwoWay));
            return button;
        }

        /// <summary>
        /// Wraps a tab's content in a layout that has the page background and is visible only while
        /// the given view model flag is true.
        /// </summary>
        private StackLayout CreateTabContainer(string visibilityPath)
        {
            var container = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = (Color)StaticResource("pageBackgroundColor")
            };
            container.SetBinding(IsVisibleProperty, new Binding(visibilityPath, BindingMode.TwoWay));
            return container;
        }

        /// <summary>
        /// Builds a results list bound by path to its items, refresh command, refreshing flag,
        /// height and header text. The pending and reviewed lists share this setup and differ only
        /// in the paths passed in.
        /// </summary>
        private ListView CreateLabResultsList(string itemsPath, string refreshCommandPath, string refreshingPath, string heightPath, string filteredTextPath)
        {
            // RecycleElement reuses row cells as the list scrolls, so each cell's content comes
            // only from its bindings to the current item.
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Footer = "",
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                SeparatorColor = Color.LightGray,
                BackgroundColor = (Color)StaticResource("pageBackgroundColor")
            };
            listView.SetBinding(ListView.ItemsSourceProperty, new Binding(itemsPath, BindingMode.TwoWay));
            listView.SetBinding(ListView.RefreshCommandProperty, new Binding(refreshCommandPath));
            listView.SetBinding(ListView.IsRefreshingProperty, new Binding(refreshingPath));
            // The two-way height binding carries the 135 or -1 set in the constructors into
            // HeightRequest.
            listView.SetBinding(HeightRequestProperty, new Binding(heightPath, BindingMode.TwoWay));
            listView.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);

            // The header shows the filter text from filteredTextPath above a 0.5-high light gray
            // line that divides it from the rows.
            var header = new StackLayout
            {
                BackgroundColor = (Color)StaticResource("cardViewBackgroundColor"),
                Spacing = 0
            };

            var headerLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)StaticResource("label_font18_sf_medium_secondary")
            };
            headerLabel.SetBinding(Label.TextProperty, new Binding(filteredTextPath));

            var headerTextLayout = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 4),
                Spacing = 0
            };
            headerTextLayout.Children.Add(headerLabel);
            header.Children.Add(headerTextLayout);

            header.Children.Add(new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 0.5,
                Color = Color.LightGray
            });

            listView.Header = header;
            return listView;
        }

        /// <summary>
        /// Builds the "no information" view of one tab. The outer container follows the tab's
        /// visibility and the message follows noRecordPath, so the message shows only when its tab
        /// is visible and that flag is true.
        /// </summary>
        private StackLayout CreateEmptyState(string tabVisibilityPath, string noRecordPath)
        {
            var container = CreateTabContainer(tabVisibilityPath);
            container.VerticalOptions = LayoutOptions.FillAndExpand;

            var message = new StackLayout
            {
                Padding = new Thickness(5),
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            message.SetBinding(IsVisibleProperty, new Binding(noRecordPath));

            message.Children.Add(new Image
            {
                Source = "Labs.png",
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });

            message.Children.Add(new Label
            {
                Text = "You have no information to show",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)StaticResource("label_font18_sf_regular_info")
            });

            container.Children.Add(message);
            return container;
        }

        /// <summary>
        /// Loaders of the two lists' item templates, in the shape XamlC gives a compiled
        /// DataTemplate: each call builds the card of one row.
        /// </summary>
        private sealed class PendingLabResultTemplate
        {
            internal object[] parentValues;
            internal LabResults root;

            /// <summary>
            /// The DataTemplate calls this whenever the ListView needs a new cell. It hands off to
            /// the page so that each call builds a new cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.LoadPendingDataTemplate();
            }
        }

        private sealed class ReviewedLabResultTemplate
        {
            internal object[] parentValues;
            internal LabResults root;

            internal object LoadDataTemplate()
            {
                return root.LoadReviewedDataTemplate();
            }
        }

        /// <summary>
        /// Builds one pending row card: a grid of 12 auto-height rows and four star columns
        /// weighted 1:4:4:1. Example: with 500 units of width, the 30 units of padding and 45 of
        /// column spacing leave 425, which split into 42.5, 170, 170 and 42.5. The labels bind to
        /// properties of the row's item.
        /// </summary>
        private ViewCell LoadPendingDataTemplate()
        {

            {
                //Disclosure Cell
                var listDisclosure = new ViewCell
                {
                    StyleId = "disclosure"
                };

                //Card View Parent (Only 1. Rest all in 1)
                var cView = new Grid
                {
                    Padding = new Thickness(15, 15, 15, 15),
                    RowSpacing = Device.RuntimePlatform == Device.iOS ? 5 : 0,
                    ColumnSpacing = 15,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto },
                                       new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                          new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                                          new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                                          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    BackgroundColor = GetResource<Color>("cardViewBackgroundColor")
                };

                var icon = new StackLayout
                {
                    WidthRequest = 40,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        new Image
                        {
                            Source = ImageSource.FromFile("Labs.png"),
                            Style = GetResource<Style>("placeholderImageStyle")
                        }
                    }
                };
                // The icon covers rows 0 to 9 of column 0. Doctor rows 10 and 11 extend past it,
                // while the arrow spans all 12 rows.
                Grid.SetRowSpan(icon, 10);
                Grid.SetColumn(icon, 0);
                cView.Children.Add(icon);

                //patient name
                cView.Children.Add(CreateCaption("Patient:", 0, 1));
                // Each caption sits in row r with its value in row r+1. A column span of 2 lets
                // the value use both middle columns, 1 and 2.
                cView.Children.Add(CreateValue("PatientName", "label_font20_sf_semibold_secondary", 1, 1, 2, true));

                cView.Children.Add(CreateCaption("DOB:", 2, 1));
                // DOB (column 1) and Status (column 2) share rows 2 and 3, side by side.
                cView.Children.Add(CreateValue("PatientDobText", "label_font18_sf_regular_secondary", 3, 1, 1, true));

                cView.Children.Add(CreateCaption("Status:", 2, 2));
                cView.Children.Add(CreateValue("StatusName", "label_font18_sf_regular_secondary", 3, 2, 1, false));

                cView.Children.Add(CreateCaption("Test:", 4, 1));
                cView.Children.Add(CreateValue("TestName", "label_font18_sf_regular_secondary", 5, 1, 2, true));

                cView.Children.Add(CreateCaption("Type:", 6, 1));
                cView.Children.Add(CreateValue("OrdersTypeName", "label_font18_sf_regular_secondary", 7, 1, 1, true));

                cView.Children.Add(CreateCaption("Date of Service:", 6, 2));
                cView.Children.Add(CreateValue("ObrDateText", "label_font18_sf_regular_secondary", 7, 2, 1, true));

                cView.Children.Add(CreateCaption("Facility:", 8, 1));
                cView.Children.Add(CreateValue("FacilityName", "label_font18_sf_regular_secondary", 9, 1, 2, false));

                // The doctor fields fill rows 10 and 11. Only the pending card has them; the
                // reviewed card stops at 10 rows.
                cView.Children.Add(CreateCaption("Doctor:", 10, 1));
                cView.Children.Add(CreateValue("DoctorNameText", "label_font18_sf_regular_secondary", 11, 1, 2, false));

                var arrow = new Image
                {
                    HorizontalOptions = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                        ? LayoutOptions.EndAndExpand
                        : default(LayoutOptions),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Source = ImageSource.FromFile("rightarrow")
                };
                // The arrow spans all 12 rows of the last column, so it is centered on the whole
                // card.
                Grid.SetRowSpan(arrow, 12);
                Grid.SetColumn(arrow, 3);
                cView.Children.Add(arrow);

                listDisclosure.View = cView;
                return listDisclosure;
            }
        }

        /// <summary>
        /// Creates a small caption label at the given row and column of the card grid.
        /// </summary>
        private Label CreateCaption(string text, int row, int column)
        {
            var label = new Label
            {
                Text = text,
                Style = GetResource<Style>("label_font12_sf_regular_info")
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// Creates a value label bound to a property of the row's item and cut off at the end with
        /// an ellipsis when too long. bottomMargin adds a gap of 5 below it, before the next
        /// caption.
        /// </summary>
        private Label CreateValue(string path, string styleKey, int row, int column, int columnSpan, bool bottomMargin)
        {
            var label = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = GetResource<Style>(styleKey)
            };
            if (bottomMargin)
                label.Margin = new Thickness(0, 0, 0, 5);
            // This string overload binds the path against the cell's BindingContext, which the
            // ListView sets to each row's item.
            label.SetBinding(Label.TextProperty, path);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            Grid.SetColumnSpan(label, columnSpan);
            return label;
        }

        /// <summary>
        /// Typed form of StaticResource: the page dictionary first, then the application's. The
        /// cast unboxes value types, so a Color key must hold a Color object.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one reviewed row card in 10 rows with the same 1:4:4:1 columns and no doctor
        /// fields. It places children with Grid.Children.Add: the four-number form takes left,
        /// right, top, bottom with right and bottom exclusive, and the two-number form takes
        /// column, then row. Styles are read straight from the application's resources.
        /// </summary>
        private ViewCell LoadReviewedDataTemplate()
        {
            {
                // OnPlatform gives a row spacing of 0 on Android and 5 on iOS; other platforms get
                // the default value of 0.
                var layout = new Grid
                {
                    Padding = new Thickness(15, 15, 15, 15),
                    RowSpacing = new OnPlatform<double> { Android = 0, iOS = 5 },
                    ColumnSpacing = 15,
                    BackgroundColor = (Color)Application.Current.Resources["cardViewBackgroundColor"],
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, }
                };

                // The arguments 0,1,0,10 put the icon in column 0 over rows 0 to 9, which is every
                // row of this card.
                layout.Children.Add(
                    new StackLayout
                    {
                        WidthRequest = 40,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children = { 
                        new Image {
                            Style = (Style)Application.Current.Resources["placeholderImageStyle"],
                            Source = ImageSource.FromFile("Labs.png")}
                        }
                    }, 0, 1, 0, 10
                );

                #region Patient more...

                layout.Children.Add(new Label
                    {
                        Text = "Patient:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 1, 0
                );

                var patientNameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font20_sf_semibold_secondary"],
                    Margin = new Thickness(0, 0, 0, 5)
                };
                patientNameLabel.SetBinding(Label.TextProperty, "PatientName");
                // The arguments 1,3,1,2 put the name in row 1 across columns 1 and 2.
                layout.Children.Add(patientNameLabel, 1, 3, 1, 2);



                layout.Children.Add(new Label
                    {
                        Text = "DOB:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 1, 2
                );

                var patientDobLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font18_sf_regular_secondary"],
                    Margin = new Thickness(0, 0, 0, 5)
                };
                patientDobLabel.SetBinding(Label.TextProperty, "PatientDobText");
                // Column 1, row 3, beneath the DOB caption. The status value sits beside it in
                // column 2.
                layout.Children.Add(patientDobLabel, 1, 3);
                #endregion


                layout.Children.Add(new Label
                    {
                        Text = "Status:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 2, 2
                );

                var statusLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font18_sf_regular_secondary"]
                };
                statusLabel.SetBinding(Label.TextProperty, "StatusName");
                layout.Children.Add(statusLabel, 2, 3);
                #region Test more...

                layout.Children.Add(new Label
                    {
                        Text = "Test:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 1, 4
                );
                

                var testNameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font18_sf_regular_secondary"],
                    Margin = new Thickness(0, 0, 0, 5)
                };
                testNameLabel.SetBinding(Label.TextProperty, "TestName");
                // The arguments 1,3,5,6 put the test name in row 5 across columns 1 and 2, under
                // its caption in row 4.
                layout.Children.Add(testNameLabel, 1, 3, 5, 6);



                layout.Children.Add(new Label
                    {
                        Text = "Type:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 1, 6
                );

                var ordersTypeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font18_sf_regular_secondary"],
                    Margin = new Thickness(0, 0, 0, 5)
                };
                ordersTypeLabel.SetBinding(Label.TextProperty, "OrdersTypeName");
                // Type and Date of Service share rows 6 and 7, in columns 1 and 2.
                layout.Children.Add(ordersTypeLabel, 1, 7);

                #endregion

                layout.Children.Add(new Label
                    {
                        Text = "Date of Service:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 2, 6
                );

                var obrDateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font18_sf_regular_secondary"],
                    Margin = new Thickness(0, 0, 0, 5)
                };
                obrDateLabel.SetBinding(Label.TextProperty, "ObrDateText");
                layout.Children.Add(obrDateLabel, 2, 7);

                layout.Children.Add(new Label
                    {
                        Text = "Facility:",
                        Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font12_sf_regular_info"]
                    }, 1, 8
                );


                var facilityLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Xamarin.Forms.Style)Application.Current.Resources["label_font18_sf_regular_secondary"]
                };
                facilityLabel.SetBinding(Label.TextProperty, "FacilityName");
                // The arguments 1,3,9,10 put the facility in row 9, the last row, across both
                // middle columns.
                layout.Children.Add(facilityLabel, 1, 3, 9, 10);

                // The arguments 3,4,0,10 put the arrow in column 3 over all 10 rows. It is pushed
                // to the end on Android and iOS.
                layout.Children.Add(
                    new Image
                    {
                        
                        Source = ImageSource.FromFile("rightarrow"),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 20, 
						HeightRequest = 20,
                        HorizontalOptions = new OnPlatform<LayoutOptions> { Android = LayoutOptions.EndAndExpand, iOS = LayoutOptions.EndAndExpand },
                    }, 3, 4, 0, 10
                );



                var viewCell = new ViewCell { StyleId = "disclosure", View = layout };
                // Gives the cell a name scope of its own, so names registered inside one cell are
                // kept apart from those of other cells.
                Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, new Xamarin.Forms.Internals.NameScope());
                return viewCell;
            }
        }
    }
}
