// Stands in for Android.Views, Android.Widget, Android.Text and the AppCompat Toolbar (Mono.Android and the
// support library): views keep the state 001 sets on them (background, padding, colours, gravity).
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public int Id { get; set; }

        public Drawable Background { get; private set; }

        public int[] Padding { get; private set; } = new int[4];

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            // This only records the values, and no layout pass follows as on Android.
            Padding = new[] { left, top, right, bottom };
        }
    }

    [System.Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17 }

    public interface IMenuItem
    {
        /// <summary>
        /// This is a plain string here, where Mono.Android gives TitleFormatted as an
        /// ICharSequence.
        /// </summary>
        string TitleFormatted { get; }
        Drawable Icon { get; }
        IMenuItem SetIcon(Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public string Hint { get; set; }
        public Color TextColor { get; private set; }
        public Color HintTextColor { get; private set; }
        public Android.Views.GravityFlags Gravity { get; set; }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetHintTextColor(Color color)
        {
            HintTextColor = color;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}

namespace Android.Text
{
    // The renderers import this namespace; a referenced namespace needs a type to exist.
    [System.Flags]
    public enum InputTypes { Null = 0, ClassText = 1 }
}

namespace Android.Support.V7.Widget
{
    /// <summary>The activity's app bar; its menu holds one item per toolbar item of the page shown.</summary>
    public class Toolbar : Android.Views.View
    {
        public Toolbar(Context context) : base(context)
        {
        }

        /// <summary>
        /// Items are added only through ToolbarMenu.Items, and there is no Add or menu inflation as
        /// on Android.
        /// </summary>
        public Android.Views.IMenu Menu { get; } = new ToolbarMenu();

        public class ToolbarMenu : Android.Views.IMenu
        {
            public List<ToolbarMenuItem> Items { get; } = new List<ToolbarMenuItem>();

            public int Size()
            {
                return Items.Count;
            }

            public Android.Views.IMenuItem GetItem(int index)
            {
                return Items[index];
            }
        }

        public class ToolbarMenuItem : Android.Views.IMenuItem
        {
            public string TitleFormatted { get; set; }
            public Drawable Icon { get; private set; }

            public Android.Views.IMenuItem SetIcon(Drawable icon)
            {
                Icon = icon;
                return this;
            }
        }
    }
}
