// Stand-in for the Naxam.TopTabbedPage.Forms package: a tabbed page (its tabs shown at the top on
// the phone); the app uses only what TabbedPage has.
using Xamarin.Forms;

namespace Naxam.Controls.Forms
{
    public class TopTabbedPage : TabbedPage
    {
    }
}
