using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Messages : BasePage
    {

        public Messages()
        {
            // Builds the XAML-declared list and resources; call it before touching lvwMessages.
            InitializeComponent();
        }


    }
}
