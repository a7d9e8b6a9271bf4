/*
 * Turns a bound number into an Italian euro amount, one way only; ProvideValue returns the
 * instance for inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// An amount in euro, Italian style: 1234.5 gives "€ 1.234,50".
    /// </summary>
    public class DecimalToCurrencyConverter : IValueConverter, IMarkupExtension
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToDecimal accepts any numeric type. The euro sign and space are added by
            // hand, while N2 gives two decimals and the it-IT separators.
            return "€ " + System.Convert.ToDecimal(value).ToString("N2", Cultura);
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
