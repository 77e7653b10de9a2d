/*
 * Android renderer for Forms pickers that, on first attach, replaces the native background with an
 * empty drawable, applies the 'secondary' text colour, centres text vertically and adds
 * density-scaled padding on every side but the right.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Droid.Renderers
{
    public class BorderlessPickerEntryRenderer : PickerRenderer
    {
        public BorderlessPickerEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                GradientDrawable gd = new GradientDrawable();

                Control.SetBackground(gd);
                Control.SetTextColor(((Color)Application.Current.Resources["secondary"]).ToAndroid());
                Control.Gravity = GravityFlags.CenterVertical;

                Control.SetPadding(CorrectCornerWithDensity(8), CorrectCornerWithDensity(8), 0, CorrectCornerWithDensity(8));

            }

        }

        /// <summary>
        /// 8 dp at density 2 gives 8 × 2 + 0.5 = 16.5, truncated to 16 pixels; adding 0.5 makes the
        /// int cast round to nearest.
        /// </summary>
        int CorrectCornerWithDensity(int corner)
        {
            return (int)((corner * Resources.DisplayMetrics.Density) + 0.5F); //correcting to exact size for HDPI, MDPI, XHDIP etc...
        }
    }
}
