using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// The navigation page every modal flow and shell tab is hosted in.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
        }
    }
}
