using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Entry drawn by the Android EntryBorderColorRenderer: rounded card background, no underline.
    /// </summary>
    public class EntryBorderColor : Entry
    {
    }

    /// <summary>
    /// Entry drawn by the Android BorderlessEntryRenderer without its underline.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }

    /// <summary>
    /// Picker drawn by the Android BorderlessPickerEntryRenderer without its underline.
    /// </summary>
    public class BorderlessPickerEntry : Picker
    {
    }

    /// <summary>
    /// WebView whose Android renderer reports the loaded page's title in PageTitle.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty PageTitleProperty =
            BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(CustomWebView), null);

        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }
    }

    /// <summary>
    /// The Android check box of the sign-in screen; tapping it flips Checked and raises CheckedChanged.
    /// </summary>
    public class Checkbox : ContentView
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool?), typeof(Checkbox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).CheckedChanged?.Invoke(bindable, System.EventArgs.Empty));

        public event System.EventHandler CheckedChanged;

        public Checkbox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Checked = !(Checked ?? false);
            GestureRecognizers.Add(tap);
        }

        public bool? Checked
        {
            get { return (bool?)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }

    /// <summary>
    /// The Dashboard's patient name entry.
    /// </summary>
    public class EntryWithBorder : Entry
    {
    }

    /// <summary>
    /// DatePicker whose NullableDate stays null until a date is picked, so "no date" can be told
    /// from today's date.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(System.DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay);

        public NullableDatePicker()
        {
            DateSelected += (s, e) => NullableDate = e.NewDate;
        }

        public System.DateTime? NullableDate
        {
            get { return (System.DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }
    }
}
