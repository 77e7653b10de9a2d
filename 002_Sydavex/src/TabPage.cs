using Sydavex.provider;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// The logged-in shell on platforms other than Android: the Dashboard in its navigation page.
    /// BadgeText carries the unread message count that Dashboard sends.
    /// </summary>
    public class TabPage : BaseTabbedPage
    {
        public TabPage()
        {
            Children.Add(new CustomNavigationPage(new Dashboard()) { Title = "Home" });
        }

        public string BadgeText { get; set; }
    }
}
