/*
 * Formats a bound DateTimeOffset with a fixed it-IT culture instead of the binding's, one way
 * only; ProvideValue returns the instance so XAML can use it inline.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// A date as day/month/year, e.g. "05/03/2024".
    /// </summary>
    public class DateTimeOffsetToDateStringConverter : IValueConverter, IMarkupExtension
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The date is formatted in the value's own offset, not in the device's time zone.
            return ((DateTimeOffset)value).ToString("dd/MM/yyyy", Cultura);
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
