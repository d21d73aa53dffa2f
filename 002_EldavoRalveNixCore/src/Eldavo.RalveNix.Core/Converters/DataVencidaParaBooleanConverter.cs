/*
 * Reports whether a bound date falls before the current UTC calendar day. Input that is not a
 * DateTime yields false, and ConvertBack returns null.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class DataVencidaParaBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime data = (DateTime)value;
                // Only the date parts are compared, so a value from earlier today is not past, and
                // today is taken in UTC rather than local time.
                return data.Date < DateTime.UtcNow.Date;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
