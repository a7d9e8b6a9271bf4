/*
 * Gives the upper-case first character of a bound string, one way only; ProvideValue returns the
 * instance for inline XAML use.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Converters
{
    /// <summary>
    /// The first letter of a description, upper case, e.g. "Taglio" gives "T".
    /// </summary>
    public class DescriptionToInitialConverter : IValueConverter, IMarkupExtension
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var testo = value as string;
            // Null, a non-string or "" gives "". Only the first character is taken, so a leading
            // space stays a space, and it-IT casing turns "è" into "È".
            return string.IsNullOrEmpty(testo) ? "" : testo.Substring(0, 1).ToUpper(Cultura);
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
