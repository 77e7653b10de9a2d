/*
 * Android renderer for Forms entries that, on first attach, swaps the native background for an
 * empty drawable, applies the 'secondary' text colour, centres text vertically and pads it by
 * screen density.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Droid.Renderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                GradientDrawable gd = new GradientDrawable();

                Control.SetBackground(gd);
                Control.SetTextColor(((Color)Application.Current.Resources["secondary"]).ToAndroid());
                Control.Gravity = GravityFlags.CenterVertical;

                // Padding runs left, top, right, bottom: 8 dp on three sides and none on the
                // right, each converted to pixels.
                Control.SetPadding(CorrectCornerWithDensity(8), CorrectCornerWithDensity(8), 0, CorrectCornerWithDensity(8));


            }

        }

        /// <summary>
        /// Rounds dp to whole pixels: 8 dp at density 1.33 gives 10.64 + 0.5 = 11.14, truncated to
        /// 11.
        /// </summary>
        int CorrectCornerWithDensity(int corner)
        {
            return (int)((corner * Resources.DisplayMetrics.Density) + 0.5F); //correcting to exact size for HDPI, MDPI, XHDIP etc...
        }
    }
}
