using System;
using System.Globalization;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Turns a hex text such as "#00AEEF" into a Color; anything else gives the default color.
    /// </summary>
    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is string && !string.IsNullOrEmpty((string)value)) ? Color.FromHex((string)value) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Color) ? ((Color)value).ToHex() : null;
        }
    }

    /// <summary>
    /// Colors a notification's text by its read flag: black while unread, gray once read.
    /// </summary>
    public class NotificationColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Color.Gray : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
