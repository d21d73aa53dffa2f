/*
 * Extracts the current selection from a SelectionChangedEventArgs so the event's argument can be
 * passed on as the selected items. Converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class SelectionChangedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other input, null included, throws ArgumentException instead of returning a
            // default.
            if (!(value is SelectionChangedEventArgs selectionChanged))
            {
                throw new ArgumentException("Expected value to be of type SelectionChangedEventArgs", nameof(value));
            }
            
            return selectionChanged.CurrentSelection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
