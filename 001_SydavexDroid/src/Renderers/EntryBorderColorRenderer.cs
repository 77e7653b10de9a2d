/*
 * Android renderer that gives Forms entries a rounded, card-coloured background, themed text and
 * hint colours, vertical centring and density-scaled padding. It reapplies this styling on every
 * element change once the native control exists, and reads each colour from the app resources,
 * which throws if a key is missing or does not hold a Color.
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
    public class EntryBorderColorRenderer : EntryRenderer
    {
        public EntryBorderColorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor(((Color)Application.Current.Resources["cardViewBackgroundColor"]).ToAndroid());
                gd.SetStroke(CorrectCornerWithDensity(0), ((Color)Application.Current.Resources["placeholderColor"]).ToAndroid());
                // The corner radius stays fractional: 10 dp at density 1.5 becomes 15.0 pixels,
                // while padding goes through CorrectCornerWithDensity and is rounded to whole
                // pixels.
                gd.SetCornerRadius(DpToPixels(this.Context, 10));

                Control.SetBackground(gd);
                Control.SetTextColor(((Color)Application.Current.Resources["secondary"]).ToAndroid());
                Control.SetHintTextColor(((Color)Application.Current.Resources["placeholderColor"]).ToAndroid());

                Control.Gravity = GravityFlags.CenterVertical;

                Control.SetPadding(CorrectCornerWithDensity(8), CorrectCornerWithDensity(8), 0, CorrectCornerWithDensity(8));
            }
        }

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
