/*
 * Lets XAML attach a comma-separated list of KeyboardFlags names to an input view. Each time the
 * value changes, the names are parsed, combined and used to create a new keyboard for that view.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Sydavex.CustomRendrer
{
    /// <summary>
    /// Attached KeyboardFlags ("CapitalizeWord", "CapitalizeSentence", ... comma separated) that
    /// give an input view a keyboard created with those flags.
    /// </summary>
    public static class KeyboardStyle
    {
        public static readonly BindableProperty KeyboardFlagsProperty =
            BindableProperty.CreateAttached("KeyboardFlags", typeof(string), typeof(KeyboardStyle), null,
                propertyChanged: OnKeyboardFlagsChanged);

        public static string GetKeyboardFlags(BindableObject view)
        {
            return (string)view.GetValue(KeyboardFlagsProperty);
        }

        public static void SetKeyboardFlags(BindableObject view, string value)
        {
            view.SetValue(KeyboardFlagsProperty, value);
        }

        private static void OnKeyboardFlagsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Views that are not an InputView, and null or empty values, are ignored, so clearing
            // the flags leaves the current keyboard in place.
            if (bindable is InputView input && newValue is string flags && !string.IsNullOrEmpty(flags))
            {
                // Each name is trimmed and parsed case-sensitively, then OR-ed onto zero:
                // "CapitalizeWord, Spellcheck" gives CapitalizeWord | Spellcheck. An unknown name
                // makes Enum.Parse throw, and then no keyboard is set.
                var value = flags.Split(',').Select(f => (KeyboardFlags)Enum.Parse(typeof(KeyboardFlags), f.Trim()))
                                 .Aggregate((KeyboardFlags)0, (all, f) => all | f);
                input.Keyboard = Keyboard.Create(value);
            }
        }
    }
}
