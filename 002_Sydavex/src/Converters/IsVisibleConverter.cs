using System;
using System.Globalization;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Negates a bool both ways, so a "no record" flag hides the list it is bound to.
    /// </summary>
    public class IsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
