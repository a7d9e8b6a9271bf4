/*
 * Gives the whole part of a bound number with it-IT thousands dots, one way only; ProvideValue
 * returns the instance for inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// The whole euros of an amount: 12.50 gives "12".
    /// </summary>
    public class DecimalToIntPartConverter : IValueConverter, IMarkupExtension
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Truncate cuts toward zero, so 1234.9 gives "1.234" and -2.7 gives "-2".
            return decimal.Truncate(System.Convert.ToDecimal(value)).ToString("N0", Cultura);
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
