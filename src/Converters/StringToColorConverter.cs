/*
 * Turns a bound hex string into a Color, one way only; ProvideValue returns the instance for
 * inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// A colour written as hex, e.g. "#7BAE79"; none gives transparent.
    /// </summary>
    public class StringToColorConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var testo = value as string;
            // A non-string value also gives Transparent through the as cast; any other text goes
            // to Color.FromHex as it is.
            return string.IsNullOrEmpty(testo) ? Color.Transparent : Color.FromHex(testo);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
