using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// The patient search bar of the list pages; the pages set its height on Android.
    /// </summary>
    public class ExtendedSearchBar : SearchBar
    {
    }
}
