using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Image of the file viewer that its container zooms.
    /// </summary>
    public class ZoomImage : Image
    {
        public void sendGesture(ContentView container)
        {
            ZoomContentView.AddZoom(container, this);
        }
    }
}
