using Sydavex.ViewModels.Others;
using MPDataAccess.ServiceAccess.Telemedicine;
using MPMobile.Config;
using MPMobile.ViewModels;
using MPMobile.ViewModels.Telemedicine;
using MPModels.Models.Telemedicine;
using MPModels.ModelsV2.Telemedicine;
using MPShared.Configurations;
using MPShared.UI.Pages;
using Newtonsoft.Json;
using Plugin.Permissions.Abstractions;
using System;
using WebPortalMoblie.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sydavex.provider
{
    public partial class LabResults : BasePage
    {
	public LabResults ()
	{
		// Init is async void and called from the constructor, so any exception it raises is not
		// observed by the caller.
		Init();
	}

        public override async void Init()
        {
            // Must run before FindByName, because the list view is created by the XAML. If the
            // name is missing, listView is null and the next line throws.
            InitializeComponent();
            _viewModel = new LabResultsViewModel { };
            BindingContext = _viewModel;
            var listView = FindByName<ListView>("DynamicItemsListView");
            // The factory runs once per realised cell, so every card gets its own views. The
            // binding paths below resolve against that row's item, and a misspelled path shows
            // blank text rather than throwing.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                // Each card is a 10-row by 4-column grid. Columns split 1:4:4:1 after padding and
                // spacing: on a 375-wide cell, 375 - 30 padding - 45 spacing = 300, giving 30,
                // 120, 120 and 30. Every row is Auto, so an empty row collapses to its spacing.
                var layout = new Grid
                {
                    Padding = new Thickness(15, 15, 15, 15),
                    RowSpacing = new OnPlatform<double> { Android = 0, iOS = 5 },
                    ColumnSpacing = 15,
                    BackgroundColor = (Color)Application.Current.Resources["cardViewBackgroundColor"],
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, }
                };

                // The four-number Add overload is (left, right, top, bottom) with exclusive ends,
                // so 0, 1, 0, 10 puts the icon in column 0 across all ten rows.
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
                // 1, 3, 1, 2 spans columns 1 and 2 on row 1, so a long name gets both text columns
                // before it truncates.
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
                // The two-number overload is (column, row). DOB sits at row 3, column 1, beside
                // the status at row 3, column 2.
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
                // The test name also spans both text columns on row 5, so nothing may be placed at
                // column 2, rows 4 and 5, without overlapping it.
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
                // The facility spans both text columns on row 9, the last row.
                layout.Children.Add(facilityLabel, 1, 3, 9, 10);

                // Column 3 across rows 0 to 9 keeps the arrow vertically centred on the whole
                // card, whatever the row heights.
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
                // Gives each cell its own name scope instead of sharing the page's.
                Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, new Xamarin.Forms.Internals.NameScope());
                return viewCell;
            });
        }

    }
}
