using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Text of the file viewer that its container zooms.
    /// </summary>
    public class ZoomLabel : Label
    {
        public void sendGesture(ContentView container)
        {
            ZoomContentView.AddZoom(container, this);
        }
    }
}
