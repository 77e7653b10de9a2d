using Xamarin.Forms;
using System;
using Sydavex.ViewModels;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Sydavex.provider
{
    public partial class LabResults : BasePage
    {
        public LabResults()
        {
            InitializeComponent();
        }        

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
        /// Looks in the page's own dictionary first, then in the application's. A key missing from
        /// both makes the application indexer throw, so every style or color key used below must
        /// exist in one of them.
        /// </summary>
        private object StaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each tab gets two buttons sharing the same cells, one pair per visibility flag. The
        /// selected look comes from which pair is showing, not from restyling a button, so both
        /// pairs must bind opposite flags.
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
            // TwoWay means the visibility flag on the view model can also be written from the view
            // side.
            button.SetBinding(IsVisibleProperty, new Binding(visibilityPath, BindingMode.TwoWay));
            return button;
        }

        /// <summary>
        /// Used for both the list and the empty state of a tab, so each tab's parts show and hide
        /// together on the same flag.
        /// </summary>
        private StackLayout CreateTabContainer(string visibilityPath)
        {
            // The cast throws if the key holds something other than a Color.
            var container = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = (Color)StaticResource("pageBackgroundColor")
            };
            container.SetBinding(IsVisibleProperty, new Binding(visibilityPath, BindingMode.TwoWay));
            return container;
        }

        private ListView CreateLabResultsList(string itemsPath, string refreshCommandPath, string refreshingPath, string heightPath, string filteredTextPath)
        {
            // RecycleElement reuses cells while scrolling, so row templates must take all their
            // state from the binding context. HasUnevenRows lets those rows differ in height.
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
            // The list height is driven by the view model, so the list does not size itself to its
            // rows.
            listView.SetBinding(HeightRequestProperty, new Binding(heightPath, BindingMode.TwoWay));
            listView.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);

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
            // The header shows the current filter text for this tab, above a 0.5-unit divider
            // line.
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

        private StackLayout CreateEmptyState(string tabVisibilityPath, string noRecordPath)
        {
            var container = CreateTabContainer(tabVisibilityPath);
            // FillAndExpand lets the empty state take the remaining height, so the centered
            // message sits in the middle of the free space.
            container.VerticalOptions = LayoutOptions.FillAndExpand;

            var message = new StackLayout
            {
                Padding = new Thickness(5),
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Within a visible tab, the message shows only while the view model reports no
            // records.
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
    }
}
