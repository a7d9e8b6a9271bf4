/*
 * Formats a bound DateTimeOffset's clock time with the it-IT culture, one way only; ProvideValue
 * returns the instance for inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// The time of a date, e.g. "09:30".
    /// </summary>
    public class DateTimeOffsetToTimeStringConverter : IValueConverter, IMarkupExtension
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "HH" is the 24-hour clock in the value's own offset, so half past three in the
            // afternoon gives "15:30".
            return ((DateTimeOffset)value).ToString("HH:mm", Cultura);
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
