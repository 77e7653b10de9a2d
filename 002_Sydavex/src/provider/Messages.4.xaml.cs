using Sydavex.provider;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    public partial class Messages : BasePage
    {
    }
}
