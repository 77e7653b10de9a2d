using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    public partial class Messages : BasePage
    {

    }
}
