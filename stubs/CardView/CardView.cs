// Stands in for the CardView package (a Xamarin.Forms card control): a ContentView that shows
// CardViewContent as its content, CardViewHeightRequest tall (-1: as tall as the content).
using Xamarin.Forms;

namespace CardView
{
    public class CardView : ContentView
    {
        public static readonly BindableProperty CardViewContentProperty =
            BindableProperty.Create(nameof(CardViewContent), typeof(View), typeof(CardView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CardView)bindable).Content = (View)newValue);

        public static readonly BindableProperty CardViewHeightRequestProperty =
            BindableProperty.Create(nameof(CardViewHeightRequest), typeof(double), typeof(CardView), -1d,
                propertyChanged: (bindable, oldValue, newValue) => ((CardView)bindable).HeightRequest = (double)newValue);

        public View CardViewContent
        {
            get { return (View)GetValue(CardViewContentProperty); }
            set { SetValue(CardViewContentProperty, value); }
        }

        public double CardViewHeightRequest
        {
            get { return (double)GetValue(CardViewHeightRequestProperty); }
            set { SetValue(CardViewHeightRequestProperty, value); }
        }
    }
}
