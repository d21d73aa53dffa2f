/*
 * Returns true when the bound item count exceeds five, so 6 gives true and 5 gives false. Null or
 * non-int input counts as zero, and converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class NúmeroMáximoItensExibiçãoPopupMenuConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? numeroDeItems = value as int?;
            return (numeroDeItems ?? 0) > 5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
