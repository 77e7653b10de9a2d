// Stand-in for the ImageCircle plugin (assembly ImageCircle.Forms.Plugin): an image shown in a
// circle; the app sets only what Image has.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
