using CardView;
using Sydavex.Resources.Localization;
using Sydavex.providerMore;
using Sydavex.ViewModels;
using System;
using Sydavex.Utility;
using Sydavex.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.ViewModels.Telemedicine;

namespace Sydavex.provider
{
    public partial class LabResults : BasePage
    {
        protected override void LoadDataTemplate()
        {

            // The factory runs once for each cell the list creates, so every card gets its own
            // views. Bindings resolve against that cell's item.
            lvwListView.ItemTemplate = new DataTemplate(() =>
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

                var i = new StackLayout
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
                // The icon covers rows 0 through 9, so it is centred on the upper ten rows and not
                // on the Doctor rows.
                Grid.SetRowSpan(i, 10);
                Grid.SetColumn(i, 0);
                cView.Children.Add(i);

                //patient name
                cView.Children.Add(CreateCaption("Patient:", 0, 1));
                // A span of 2 lets the value run across both field columns when no second field
                // shares the line.
                cView.Children.Add(CreateValue("PatientName", "label_font20_sf_semibold_secondary", 1, 1, 2, true));

                cView.Children.Add(CreateCaption("DOB:", 2, 1));
                cView.Children.Add(CreateValue("PatientDobText", "label_font18_sf_regular_secondary", 3, 1, 1, true));

                // Status shares the DOB rows in column 2, so DOB must keep a span of 1.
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
                // This spans all twelve rows, so the arrow is centred on the whole card.
                Grid.SetRowSpan(arrow, 12);
                Grid.SetColumn(arrow, 3);
                cView.Children.Add(arrow);

                listDisclosure.View = cView;
                return listDisclosure;
            });
        }

        /// <summary>
        /// Captions are plain text with no binding and take a single grid cell.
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
        /// The path is a binding path on the list item, not display text.
        /// </summary>
        private Label CreateValue(string path, string styleKey, int row, int column, int columnSpan, bool bottomMargin)
        {
            var label = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = GetResource<Style>(styleKey)
            };
            // The 5-unit bottom gap separates a value from the caption below it. Values that pass
            // false get no gap.
            if (bottomMargin)
                label.Margin = new Thickness(0, 0, 0, 5);
            label.SetBinding(Label.TextProperty, path);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            Grid.SetColumnSpan(label, columnSpan);
            return label;
        }

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application's. The cast
        /// throws if the stored value is not a T. The fallback indexer throws if the key is in
        /// neither dictionary.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
