/*
 * Parses a bound string into a Thickness, one way only; ProvideValue returns the instance for
 * inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// A margin written as "left|top|right|bottom", as App.MarginTopLeft and the others are.
    /// </summary>
    public class MarginThicknessConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs four |-separated numbers with dot decimals, read in the invariant culture
            // whatever the device language. For example, "10|5.5|10|0" gives left 10, top 5.5,
            // right 10 and bottom 0. Fewer parts or non-numbers throw.
            var valori = ((string)value).Split('|');
            return new Thickness(double.Parse(valori[0], CultureInfo.InvariantCulture), double.Parse(valori[1], CultureInfo.InvariantCulture),
                double.Parse(valori[2], CultureInfo.InvariantCulture), double.Parse(valori[3], CultureInfo.InvariantCulture));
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
