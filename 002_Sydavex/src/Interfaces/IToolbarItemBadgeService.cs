/*
 * Sets a text badge with given colors on a page's toolbar item.
 */
using Xamarin.Forms;

namespace Sydavex.Interfaces
{
    public interface IToolbarItemBadgeService
    {
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}
