using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelleDor.XForms.Converters
{
    /// <summary>
    /// Shows a date and time as a slot text, e.g. "Dinsdag 5 maart 14:30", the same words the move
    /// confirmation uses. Anything that is not a DateTime passes through unchanged.
    /// </summary>
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return value;
            }

            var date = (DateTime)value;
            return $"{date.ToMyLongDateWithoutYear().ToUpperFirstChar()} {date.ToMyShortTime()}";
        }

        /// <summary>
        /// The text is for display only and is not read back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
