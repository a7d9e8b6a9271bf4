/*
 * Gives a bound DateTimeOffset's abbreviated month name in it-IT, one way only; ProvideValue
 * returns the instance so XAML can use it inline.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// The short Italian month of a date, e.g. "gen".
    /// </summary>
    public class DateTimeOffsetToMonthStringConverter : IValueConverter, IMarkupExtension
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The month is read in the value's own offset; March gives "mar".
            return ((DateTimeOffset)value).ToString("MMM", Cultura);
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
