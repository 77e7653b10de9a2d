using System;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Full-screen holder of a file's image or text; pinching it zooms its content, panning moves
    /// the zoomed content.
    /// </summary>
    public class ZoomContentView : ContentView
    {
        /// <summary>
        /// Adds the pinch and pan recognizers to the container; the scale never goes below 1.
        /// </summary>
        public static void AddZoom(ContentView container, View view)
        {
            double startScale = 1, x = 0, y = 0;
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (sender, e) =>
            {
                if (e.Status == GestureStatus.Started)
                    startScale = view.Scale;
                else if (e.Status == GestureStatus.Running)
                    view.Scale = Math.Max(1, view.Scale + (e.Scale - 1) * startScale);
            };
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (sender, e) =>
            {
                // An unzoomed view stays where it is.
                if (view.Scale == 1)
                    return;
                if (e.StatusType == GestureStatus.Running)
                {
                    view.TranslationX = x + e.TotalX;
                    view.TranslationY = y + e.TotalY;
                }
                else if (e.StatusType == GestureStatus.Completed)
                {
                    x = view.TranslationX;
                    y = view.TranslationY;
                }
            };
            container.GestureRecognizers.Add(pinch);
            container.GestureRecognizers.Add(pan);
        }
    }
}
