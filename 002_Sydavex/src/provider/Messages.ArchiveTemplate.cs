/*
 * Builds the row template for archived messages in code. Each row is a four-column card showing
 * sender, recipient, date, subject and body, with an Unarchive context action wired to
 * UnArchiveButton_Clicked. GetResource supplies styles, colors and spacing, looking in the page's
 * dictionary first and then the application's. The lookups run each time a row is built, so a
 * missing key throws while rows are being created, not when the template is created. Unlike the
 * inbox row, this row has no new-message marker and leaves column 0 empty.
 */
using System;
using Sydavex.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Sydavex.Models;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    public partial class Messages : BasePage
    {
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Each use of the template builds a new cell with its own menu item and its own Clicked
        /// subscription.
        /// </summary>
        DataTemplate CreateMessageTemplate()
        {
            return new DataTemplate(() =>
            {
                // The factory runs once per built row, so each row gets its own MenuItem, Grid and
                // labels, and nothing is shared between rows.
                var unArchiveItem = new MenuItem();
                unArchiveItem.Clicked += UnArchiveButton_Clicked;
                // The parameter is bound to the row's MessageId, so the MenuItem that raises
                // Clicked holds the id of its own message.
                unArchiveItem.SetBinding(MenuItem.CommandParameterProperty, "MessageId");
                unArchiveItem.Text = "Unarchive";

                var grid = new Grid
                {
                    Padding = new Thickness(15, 12, 15, 15),
                    BackgroundColor = (Color)GetResource("cardViewBackgroundColor"),
                    RowSpacing = 5,
                    ColumnSpacing = (double)GetResource("columnSpacing"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                grid.SetBinding(Element.ClassIdProperty, "MessageData");

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns share the width left after padding and spacing in the ratio 1:6:2:1, so
                // 300 units split as 30/180/60/30. Column 0 holds nothing.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var fromLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)GetResource("label_font18_sf_regular_secondary")
                };
                fromLabel.SetBinding(Label.TextProperty, "FromNameText");
                Grid.SetRow(fromLabel, 0);
                // Sender and recipient sit only in column 1, the 6-star column, and are cut with
                // an ellipsis when they are wider than it.
                Grid.SetColumn(fromLabel, 1);
                grid.Children.Add(fromLabel);

                var toLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)GetResource("label_font18_sf_regular_secondary")
                };
                toLabel.SetBinding(Label.TextProperty, "ToNameText");
                Grid.SetRow(toLabel, 1);
                Grid.SetColumn(toLabel, 1);
                grid.Children.Add(toLabel);

                var subjectLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Start,
                    Style = (Style)GetResource("label_font14_sf_regular_info"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                subjectLabel.SetBinding(Label.TextProperty, "Subject");
                Grid.SetRow(subjectLabel, 2);
                Grid.SetColumn(subjectLabel, 1);
                // Subject and body span columns 1 and 2. In the 300-unit example that gives them
                // 180 + 60 = 240 units, plus the spacing between the two columns.
                Grid.SetColumnSpan(subjectLabel, 2);
                grid.Children.Add(subjectLabel);

                var bodyLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)GetResource("label_font14_sf_regular_info")
                };
                bodyLabel.SetBinding(Label.TextProperty, "Body");
                Grid.SetRow(bodyLabel, 3);
                Grid.SetColumn(bodyLabel, 1);
                Grid.SetColumnSpan(bodyLabel, 2);
                grid.Children.Add(bodyLabel);

                var dateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)GetResource("label_font14_sf_regular_info")
                };
                // The date format only takes effect when FormattedCreatedAt is a DateTime. A
                // string value is shown unchanged.
                dateLabel.SetBinding(Label.TextProperty, "FormattedCreatedAt", stringFormat: "{0:MM/dd/yyyy}");
                // The date shares row 1 with the recipient and spans columns 2 and 3 (60 + 30 = 90
                // of the 300 units), aligned to the right.
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 2);
                Grid.SetColumnSpan(dateLabel, 2);
                grid.Children.Add(dateLabel);

                var arrowImage = new Image
                {
                    Source = "rightarrow",
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The fixed 20×20 arrow sits in column 3 of row 2, beside the subject, and has no
                // binding.
                Grid.SetRow(arrowImage, 2);
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                var cell = new ViewCell
                {
                    StyleId = "disclosure",
                    View = grid
                };
                // The menu is attached through ContextActions, so it belongs to this one cell and
                // shows on the platform's context gesture for the row.
                cell.ContextActions.Add(unArchiveItem);
                return cell;
            });
        }

        /// <summary>
        /// Page resources come first. If the key is missing there, the application lookup throws
        /// when it is absent too.
        /// </summary>
        object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
