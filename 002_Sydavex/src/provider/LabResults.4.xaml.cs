using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabResults : BasePage
    {

    }
}
