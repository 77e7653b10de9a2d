/*
 * Android renderer that draws Forms pickers as rounded rectangles filled with the card background
 * colour, with themed text and hint colours, vertical centring and density-scaled padding. Styling
 * is reapplied on every element change once the native control exists, and every colour comes from
 * Application.Current.Resources, so each key must exist and hold a Color.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Droid.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                return;
            }
            if (Control != null)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor(((Color)Application.Current.Resources["cardViewBackgroundColor"]).ToAndroid());
                // The stroke width of 0 dp converts to (int)(0 + 0.5) = 0 pixels.
                gd.SetStroke(CorrectCornerWithDensity(0), ((Color)Application.Current.Resources["placeholderColor"]).ToAndroid());
                // DpToPixels keeps the fraction: 10 dp at density 2.625 gives a 26.25-pixel
                // radius.
                gd.SetCornerRadius(DpToPixels(this.Context, 10));


                Control.SetBackground(gd);
                Control.SetTextColor(((Color)Application.Current.Resources["secondary"]).ToAndroid());
                Control.SetHintTextColor(((Color)Application.Current.Resources["placeholderColor"]).ToAndroid());
                Control.Gravity = GravityFlags.CenterVertical;
                Control.SetPadding(CorrectCornerWithDensity(8), CorrectCornerWithDensity(8), 0, CorrectCornerWithDensity(8));


            }

        }

        /// <summary>
        /// Converts dp to pixels through TypedValue with the context's display metrics and returns
        /// a float without rounding, unlike CorrectCornerWithDensity.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }

        int CorrectCornerWithDensity(int corner)
        {
            return (int)((corner * Resources.DisplayMetrics.Density) + 0.5F); //correcting to exact size for HDPI, MDPI, XHDIP etc...
        }
    }
}
