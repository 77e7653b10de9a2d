/*
 * Builds one row of the inbox list: a four-column card with an unread marker, sender, date,
 * subject, body and a disclosure arrow, plus an Archive context action routed to the page's
 * ArchiveButton_Clicked. root and parentValues must both be set before LoadDataTemplate runs. The
 * menu handler is taken from root, and every style, color, spacing value and converter is resolved
 * through FindResource on each call. IsNewMessage drives three things: the marker's visibility
 * and, through two converters, the font family of the sender and of the subject.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Sydavex.provider {
    public partial class Messages : BasePage {
        private sealed partial class InboxMessageTemplate {
            // The field half of the compiled template: the page's resources and the page itself.
            internal object[] parentValues;
            /// <summary>
            /// Supplies the Clicked handler, so building a row while this is null throws
            /// NullReferenceException.
            /// </summary>
            internal Messages root;

            internal object LoadDataTemplate() {
                ViewCell cell = new ViewCell();
                cell.StyleId = "disclosure";

                MenuItem archiveItem = new MenuItem();
                archiveItem.Clicked += root.ArchiveButton_Clicked;
                // The binding resolves against the row's message, so this MenuItem holds that
                // message's MessageId when Clicked fires.
                archiveItem.SetBinding(MenuItem.CommandParameterProperty, "MessageId");
                archiveItem.Text = "Archive";
                cell.ContextActions.Add(archiveItem);

                Grid grid = new Grid();
                grid.Padding = new Thickness(15.0, 12.0, 15.0, 15.0);
                grid.SetBinding(Element.ClassIdProperty, "MessageData");
                grid.RowSpacing = 5.0;
                grid.ColumnSpacing = (double)FindResource("columnSpacing");
                grid.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.BackgroundColor = (Color)FindResource("cardViewBackgroundColor");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Image newIndicator = new Image();
                newIndicator.Source = "New_Indicator";
                // Spans all three rows in column 0, the 1-star column, and shows only while
                // IsNewMessage is true.
                Grid.SetRowSpan(newIndicator, 3);
                Grid.SetColumn(newIndicator, 0);
                newIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsNewMessage");
                newIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
                newIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
                // Phone and tablet get the same style. Other idioms leave the OnIdiom value unset,
                // so the image gets no style there.
                OnIdiom<Style> indicatorStyle = new OnIdiom<Style>();
                indicatorStyle.Tablet = (Style)FindResource("notificationImageStyle");
                indicatorStyle.Phone = (Style)FindResource("notificationImageStyle");
                newIndicator.Style = indicatorStyle;
                grid.Children.Add(newIndicator);

                Label fromLabel = new Label();
                Grid.SetRow(fromLabel, 0);
                Grid.SetColumn(fromLabel, 1);
                fromLabel.SetBinding(Label.TextProperty, "FromName");
                fromLabel.VerticalTextAlignment = TextAlignment.Center;
                // The converter turns IsNewMessage into the sender's font family, so read and
                // unread rows can use different faces while sharing one template.
                fromLabel.SetBinding(Label.FontFamilyProperty, new Binding("IsNewMessage", converter: (IValueConverter)FindResource("MessageUnreadFromFontFamilyConverter")));
                fromLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // The style is assigned after the font binding, but a bound value still takes
                // precedence over a style setter, so the converter's font family is kept.
                fromLabel.Style = (Style)FindResource("label_font18_sf_secondary");
                grid.Children.Add(fromLabel);

                Label subjectLabel = new Label();
                subjectLabel.SetBinding(Label.TextProperty, "Subject");
                subjectLabel.VerticalTextAlignment = TextAlignment.Start;
                subjectLabel.SetBinding(Label.FontFamilyProperty, new Binding("IsNewMessage", converter: (IValueConverter)FindResource("MessageUnreadSubjectFontFamilyConverter")));
                Grid.SetRow(subjectLabel, 1);
                Grid.SetColumn(subjectLabel, 1);
                Grid.SetColumnSpan(subjectLabel, 2);
                subjectLabel.LineBreakMode = LineBreakMode.TailTruncation;
                subjectLabel.Style = (Style)FindResource("label_font14_sf_info");
                grid.Children.Add(subjectLabel);

                Label bodyLabel = new Label();
                bodyLabel.SetBinding(Label.TextProperty, "Body");
                bodyLabel.VerticalTextAlignment = TextAlignment.Start;
                bodyLabel.LineBreakMode = LineBreakMode.TailTruncation;
                Grid.SetRow(bodyLabel, 2);
                Grid.SetColumn(bodyLabel, 1);
                Grid.SetColumnSpan(bodyLabel, 2);
                bodyLabel.Style = (Style)FindResource("label_font14_sf_regular_info");
                grid.Children.Add(bodyLabel);

                Label dateLabel = new Label();
                // As in the archive row, the date format needs a DateTime value. Here the date
                // sits on row 0 beside the sender and spans columns 2 and 3.
                dateLabel.SetBinding(Label.TextProperty, new Binding("FormattedCreatedAt", stringFormat: "{0:MM/dd/yyyy}"));
                dateLabel.LineBreakMode = LineBreakMode.TailTruncation;
                dateLabel.HorizontalTextAlignment = TextAlignment.End;
                dateLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);
                Grid.SetColumnSpan(dateLabel, 2);
                dateLabel.Style = (Style)FindResource("label_font14_sf_regular_info");
                grid.Children.Add(dateLabel);

                Image arrowImage = new Image();
                arrowImage.Source = "rightarrow";
                arrowImage.VerticalOptions = LayoutOptions.EndAndExpand;
                arrowImage.WidthRequest = 20.0;
                arrowImage.HeightRequest = 20.0;
                arrowImage.HorizontalOptions = LayoutOptions.EndAndExpand;
                // The arrow sits in column 3 of row 1, beside the subject line.
                Grid.SetRow(arrowImage, 1);
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                cell.View = grid;
                return cell;
            }

            private object FindResource(string key) {
                // Entries are searched in array order, and the first VisualElement whose
                // dictionary has the key wins. Entries that are not VisualElements are skipped.
                foreach (object parent in parentValues) {
                    VisualElement element = parent as VisualElement;
                    object value;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;
                }
                object appValue;
                // Unlike the page's GetResource, a missing Application.Current or application
                // dictionary falls through to the exception below instead of failing on null.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out appValue))
                    return appValue;
                // The message names the key, so a missing resource is reported as soon as the
                // first row is built.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
