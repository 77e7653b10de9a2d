using System;
using System.Globalization;
using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Gives a message row's sender the bold font while the message is unread (the bound value is
    /// its Read flag) and the regular font once it is read.
    /// </summary>
    public class MessageUnreadFromFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? "sfuiregular" : "sfuibold";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The same for the subject line.
    /// </summary>
    public class MessageUnreadSubjectFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? "sfuiregular" : "sfuibold";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
