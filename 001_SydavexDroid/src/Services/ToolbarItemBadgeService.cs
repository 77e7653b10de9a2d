/*
 * Puts a text badge on a native toolbar menu item on the main thread, finding the Android toolbar
 * by id in the current activity; a missing toolbar or an empty value does nothing.
 */
using Sydavex.Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Droid.Services
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    var toolbar = CrossCurrentActivity.Current.Activity.FindViewById(Resource.Id.toolbar) as Android.Support.V7.Widget.Toolbar;
                    if (toolbar != null && !string.IsNullOrEmpty(value))
                    {
                        // The Forms item is matched to the native menu by position, so
                        // page.ToolbarItems and the menu must be in the same order; item 2 with a
                        // three-item menu maps to GetItem(2).
                        int index = page.ToolbarItems.IndexOf(item);
                        if (toolbar.Menu.Size() > index)
                        {
                            var menuItem = toolbar.Menu.GetItem(index);
                            BadgeDrawable.SetBadgeText(CrossCurrentActivity.Current.Activity, menuItem, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                        }
                    }
                });
        }
    }
}
