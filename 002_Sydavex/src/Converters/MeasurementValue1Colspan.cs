using System;
using System.Globalization;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Column span of a measurement's first value: both columns when the second value is hidden.
    /// </summary>
    public class MeasurementValue1Colspan : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? 2 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is int && (int)value == 2);
        }
    }
}
