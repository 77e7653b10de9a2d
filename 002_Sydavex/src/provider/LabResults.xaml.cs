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

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabResults : BasePage
    {
        EhrLabResultViewModel _vm;
        public LabResultStatus SelectedTab { get; set; }
        /// <summary>
        /// Default entry: no person filter and Pending Review selected. Results load only after
        /// OnAppearing sends "RenderLabResults", which this constructor subscribes to.
        /// </summary>
        public LabResults()
        {
            InitializeComponent();
            // The view model comes from the BindingContext the XAML sets, so InitializeComponent
            // must run first. Otherwise the cast yields null and every _vm access below throws.
            _vm = (EhrLabResultViewModel)BindingContext;
            if(Device.RuntimePlatform == "Android")
                searchPatientName.HeightRequest = Settings.SearchBarHeight;
            _vm.PageTitle = "Lab and Reports";
            _vm.IsRedirectingBack = false;
            // GetLabs is async void and is not awaited. The constructor goes on while the order
            // types load, and its failures are handled inside GetLabs, not here.
            GetLabs();
            _vm.PersonId = null;
            _vm.OrderTypeId = null;
            _vm.PendingItemsListHeight = 135;
            _vm.ReviewedItemsListHeight = 135;
            _vm.PendingItemPageNumber = 1;
            _vm.PendingItemsListHeight = 135;
            _vm.ReviewedItemsListHeight = 135;
            SelectedTab = LabResultStatus.PendingReview;

            // Each constructor subscribes to its own message name, and OnAppearing chooses which
            // one to send. The page must therefore stay subscribed to the one matching how it was
            // built.
            MessagingCenter.Subscribe<App>(this, "RenderLabResults", async (sender) =>
            {
                try
                {
                    ShowLoader();
                    // Only the visible tab is reloaded from page 1. The other tab reloads when its
                    // button is tapped, because OnAppearing cleared its loaded flag.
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
                    // A 401 goes to HandleAPIException instead of a toast. Other API errors are
                    // logged and surfaced as a toast.
                    if (statusCode == 401)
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
        /// Opens on a caller-chosen tab. IsSelectedTabConstructorCall routes OnAppearing to
        /// "RenderSelectedTabLabResults" so that tab is reloaded first.
        /// </summary>
        public LabResults(LabResultStatus selectedTab)
        {
            InitializeComponent();
            SelectedTab = selectedTab;
            GetLabs();
            // This cast follows GetLabs. On Android, GetLabs returns at once and sets _vm later.
            // On other platforms it awaits before touching _vm, so _vm is assigned by then in
            // either case.
            _vm = (EhrLabResultViewModel)BindingContext;
            _vm.PersonId = null;
            _vm.OrderTypeId = null;
            _vm.PageTitle = "Lab and Reports";
            _vm.IsRedirectingBack = false;
            _vm.PendingItemsListHeight = 135;
            _vm.ReviewedItemsListHeight = 135;
            _vm.IsSelectedTabConstructorCall = true;
            SelectedTab = selectedTab;
            _vm.PendingItemsListHeight = 135;
            _vm.ReviewedItemsListHeight = 135;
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
                    if (statusCode == 401)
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
        /// Person-scoped entry. PersonId is passed to every fetch, and the patient-name search bars
        /// are hidden because the list already belongs to one person.
        /// </summary>
        public LabResults(Guid personId, short inPatientStatus = 0)
        {
            InitializeComponent();
            GetLabs();
            _vm = (EhrLabResultViewModel)BindingContext;
            _vm.PersonId = personId;
            _vm.OrderTypeId = null;
            _vm.InPatientStatus = inPatientStatus;
            // The title depends on inPatientStatus. Any value other than 0, 1 or 2 leaves
            // PageTitle as it was.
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
            // -1 is the Xamarin.Forms value for an unset HeightRequest, so the lists size
            // themselves. The other constructors fix them at 135.
            _vm.PendingItemsListHeight = -1;
            _vm.ReviewedItemsListHeight = -1;
            _vm.IsPendingResultsSearchBarVisible = false;
            _vm.IsReviewedResultsSearchBarVisible = false;
            _vm.PendingItemsListHeight = -1;
            _vm.ReviewedItemsListHeight = -1;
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
                    if (statusCode == 401)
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
        /// A filter change resets both tabs to page 1 and refetches both, so the two tabs always
        /// share the same OrderTypeId.
        /// </summary>
        private async void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;

                // SelectedIndex is -1 when nothing is selected, for example while ItemsSource is
                // being replaced.
                if (selectedIndex != -1)
                {
                    OrderType order = (OrderType)picker.ItemsSource[selectedIndex];
                    if (order != null)
                    {
                        // Id 0 is the "All" entry that GetLabs prepends, so it maps to no
                        // order-type filter.
                        if (order.OrdersTypeId == 0)
                        {
                            _vm.OrderTypeId = null;
                        }
                        else
                        {
                            _vm.OrderTypeId = order.OrdersTypeId;
                        }
                        _vm.FilterType = order.OrdersTypeName;
                        // The loaded flag of the hidden tab is cleared here and its own flag set
                        // afterwards. Both lists are refetched below, so both flags end up
                        // reflecting fresh data.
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
                        // false suppresses a second ShowLoader. GetPendingLabResults has already
                        // shown and hidden it.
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

        protected override async void OnAppearing()
        {
            try
            {
                // This is true when this page is on top of the stack, not returning under a popped
                // page. Both tabs are then marked stale so the current one reloads.
                var HighestPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                if (HighestPage.Id == Id)
                {
                    _vm.HasPendingScreenLoaded = false;
                    _vm.HasReviewedScreenLoaded = false;
                }
                if (_vm.IsRedirectingBack)
                {
                    _vm.HasPendingScreenLoaded = false;
                    _vm.HasReviewedScreenLoaded = false;
                    _vm.IsRedirectingBack = false;
                }
                // The render message is sent from a background thread and is not awaited. The tab
                // visibility below is therefore set before the fetch finishes.
                Task.Run(() =>
                {
                    App app = (App)App.Current;
                    // PersonId is checked before the tab flag, so a person-scoped page always uses
                    // its own message. These checks must match the message each constructor
                    // subscribed to.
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
        public async void OnPendingListItemTabbed(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Returns early if the event args are null, so no item is processed.
                if (e == null)
                {
                    return; // has been set to null, do not 'process' tapped event
                }
                ((ListView)sender).SelectedItem = null; // de-select the row
                // If the item is not an EhrLabRecordListViewModel, model is null and the next line
                // throws. The catch then reports it.
                var model = e.Item as EhrLabRecordListViewModel;
                await Navigation.PushAsync(new LabResultDetail(Convert.ToInt64(model.EhrLabId), LabResultStatus.PendingReview.ToString()), true);
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "pending list item tabbed event");
            }
        }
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
                await Navigation.PushAsync(new LabResultDetail(Convert.ToInt64(model.EhrLabId), LabResultStatus.Reviewed.ToString()), true);
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "Lab result", "reviewed list item tabbed event");
            }
        }

        public async void OnPendingItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.PendingLabResults.Count == 0)
                    return;
                // Loads the next page only when the list is full up to the current page and the
                // appearing row is the last loaded item. With a page size of 20 on page 2, 40 or
                // more items are needed. A short last page never triggers another fetch.
                if (_vm.PendingLabResults.Count >= _vm.PendingItemPageNumber * _vm.PendingItemPageSize
            && ((EhrLabRecordListViewModel)e.Item).EhrLabId == ((EhrLabRecordListViewModel)_vm.PendingLabResults[_vm.PendingLabResults.Count - 1]).EhrLabId)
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
        public async void OnReviewedItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (_vm.ReviewedLabResults.Count == 0)
                    return;
                if (_vm.ReviewedLabResults.Count >= _vm.ReviewedItemPageNumber * _vm.ReviewedItemPageSize
            && ((EhrLabRecordListViewModel)e.Item).EhrLabId == ((EhrLabRecordListViewModel)_vm.ReviewedLabResults[_vm.ReviewedLabResults.Count - 1]).EhrLabId)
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
        public async void OnSearchBarTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            try
            {
                // Only an empty text reloads, which happens when the search is cleared. Non-empty
                // text waits for SearchPatientName_SearchButtonPressed.
                if (SelectedTab == LabResultStatus.PendingReview && string.IsNullOrEmpty(textChangedEventArgs.NewTextValue) == true)
                {
                    _vm.PendingItemPageNumber = 1;
                    // The other tab is marked stale because clearing the name changes its result
                    // set as well.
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

        private async void BtnTabPending_Clicked(object sender, EventArgs e)
        {
            SelectedTab = LabResultStatus.PendingReview;
            // A tab fetches only if its flag was cleared by appearing, filtering or searching.
            // Otherwise switching tabs just toggles visibility and keeps the loaded pages.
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

        private async void BtnTabReviewed_Clicked(object sender, EventArgs e)
        {
            SelectedTab = LabResultStatus.Reviewed;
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

        private async void SearchPatientName_SearchButtonPressed(object sender, EventArgs e)
        {
            ShowLoader();
            // The search applies to the current tab. The other tab is marked stale so it refetches
            // with the same name when it is opened.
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
        /// <summary>
        /// Builds the order-type picker list with "All" (id 0) first, followed by the server types.
        /// OrderTypes is assigned only when the server returns a list.
        /// </summary>
        public async void GetLabs()
        {
            try
            {
                var orderTypeList = new List<OrderType> { new OrderType { OrdersTypeId = 0, OrdersTypeName = "All", OrdersTypeCode = "All" } };

                ISydavexApi api = App.SydavexApi;
                List<OrderType> response = null;

                // On Android the call runs on a background task, and the method returns without
                // waiting. Exceptions from that task are never observed by the catch blocks below,
                // and the continuation assigns _vm.OrderTypes off the UI thread.
                if (Device.RuntimePlatform == "Android")
                {
                    _ = Task.Run(async () =>
                    {
                        response = await api.GetLabTypes(Settings.Token);
                    }).ContinueWith(_ =>
                    {
                        if (response != null)
                        {
                            orderTypeList.AddRange(response);
                            _vm.OrderTypes = orderTypeList;
                        }
                    });
                    return;
                }
                response = await api.GetLabTypes(Settings.Token);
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
                if (statusCode == 401)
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


        private async Task GetPendingLabResults()
        {
            try
            {
                ShowLoader();
                // The current page number, page size and all active filters are passed on each
                // call. Callers must set the page number first: 1 to restart, or incremented to
                // append.
                await _vm.GetPendingLabResults(_vm.PendingItemPageNumber, _vm.PendingItemPageSize, _vm.PersonId, _vm.OrderTypeId, _vm.SearchedPatientName);
                HideLoader();
            }
            catch (ApiException exc)
            {
                HideLoader();
                int statusCode = (int)exc.StatusCode;
                if (statusCode == 401)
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

        private async Task GetReviewedLabResults(bool showLoader = true)
        {
            try
            {
                // When showLoader is false, HideLoader still runs, so a loader shown by a
                // preceding call is closed here.
                if (showLoader)
                    ShowLoader();
                await _vm.GetReviewedLabResults(_vm.ReviewedItemPageNumber, _vm.ReviewedItemPageSize, _vm.PersonId, _vm.OrderTypeId, _vm.SearchedPatientName);
                HideLoader();
            }
            catch (ApiException exc)
            {
                HideLoader();
                int statusCode = (int)exc.StatusCode;
                if (statusCode == 401)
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


        private async Task LoadReviewedLabResults()
        {
            _vm.ReviewedItemPageNumber = 1;
            await GetReviewedLabResults();
        }

        private async Task LoadPendingLabResults()
        {
            _vm.PendingItemPageNumber = 1;
            await GetPendingLabResults();
        }

        public void loadLabTypeFilter(object sender, EventArgs e)
        {
            itemsPicker.Focus();
        }
    }
}
