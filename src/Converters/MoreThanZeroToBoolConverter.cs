/*
 * Maps a bound number to whether it is positive, one way only; ProvideValue returns the instance
 * for inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// True for a number above zero (a price, a duration).
    /// </summary>
    public class MoreThanZeroToBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is checked first and gives false. Any numeric type converts, so 0.01 is true
            // while 0 and -5 are false.
            return value != null && System.Convert.ToDecimal(value) > 0;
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
