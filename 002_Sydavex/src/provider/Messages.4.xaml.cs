using Sydavex.provider;
using SydaVex.Provider.Model;
using SydaVex.Telemedicine.Model;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Messages : BasePage
    {
        /// <summary>
        /// Page built from compiled XAML; shared page behaviour comes from BasePage.
        /// </summary>
        public Messages()
        {
            // Must run first so controls declared in the XAML exist before anything touches them.
            InitializeComponent();
        }
    }
}
