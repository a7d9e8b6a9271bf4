/*
 * Gives the two-digit fraction of a bound number with a leading comma, one way only; ProvideValue
 * returns the instance for inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// The cents of an amount after the comma: 12.5 gives ",50".
    /// </summary>
    public class DecimalToDecimalPartConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var importo = System.Convert.ToDecimal(value);
            // The fraction times 100 is made positive and cut by the int cast: 12.567 gives ",56"
            // and -3.25 gives ",25".
            return "," + ((int)Math.Abs((importo - decimal.Truncate(importo)) * 100)).ToString("00");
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
