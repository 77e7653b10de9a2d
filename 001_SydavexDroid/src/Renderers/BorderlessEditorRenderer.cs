/*
 * Android renderer for Forms editors that, when the first element attaches, strips the native
 * background and takes its text colour from the app's shared resources.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Droid.Renderers
{
    public class BorderlessEditorRenderer : EditorRenderer
    {
        public BorderlessEditorRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                // An empty drawable replaces the native background, so no underline or border is
                // drawn.
                GradientDrawable gd = new GradientDrawable();

                Control.SetBackground(gd);
                // Throws if the 'secondary' resource is missing or does not hold a Color.
                Control.SetTextColor(((Color)Application.Current.Resources["secondary"]).ToAndroid());
            }

        }

        int CorrectCornerWithDensity(int corner)
        {
            return (int)((corner * Resources.DisplayMetrics.Density) + 0.5F); //correcting to exact size for HDPI, MDPI, XHDIP etc...
        }

    }
}
