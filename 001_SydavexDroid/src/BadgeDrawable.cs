using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Sydavex.Droid
{
    /// <summary>
    /// A menu icon with a count drawn over it; the toolbar badge service sets it on a menu item.
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        public string Text { get; private set; }
        public Color BackgroundColor { get; private set; }
        public Color TextColor { get; private set; }

        public static void SetBadgeText(Context context, IMenuItem menuItem, string text, Color backgroundColor, Color textColor)
        {
            // The item keeps one badge, which is updated in place on later counts.
            var badge = menuItem.Icon as BadgeDrawable ?? new BadgeDrawable();
            badge.Text = text;
            badge.BackgroundColor = backgroundColor;
            badge.TextColor = textColor;
            menuItem.SetIcon(badge);
        }

        public override string ToString()
        {
            return "badge " + Text;
        }
    }
}
