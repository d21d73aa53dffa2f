/*
 * Formats a bound value as text depending on the platform Prism reports. On Android the text is
 * upper-cased with invariant rules; on every other platform it passes through unchanged. A null
 * value gives null in both cases. The converter needs an IDeviceService in its constructor, so it
 * is built through dependency injection rather than declared as a plain resource.
 */
using System;
using System.Globalization;
using Prism.AppModel;
using Prism.Services;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class StringParaFormatoPorPlataformaConverter : IValueConverter
    {
        private readonly IDeviceService _deviceService;

        public StringParaFormatoPorPlataformaConverter(IDeviceService deviceService)
        {
            _deviceService = deviceService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_deviceService.RuntimePlatform != RuntimePlatform.Android)
            {
                return value?.ToString();
            }

            // ToUpperInvariant does not depend on the current culture, so the same input gives the
            // same uppercase text on every device.
            return value?.ToString()?.ToUpperInvariant(); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
