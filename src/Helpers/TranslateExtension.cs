using System;
using System.Globalization;
using ObneLin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Helpers
{
    /// <summary>
    /// {Translate Key} in XAML, or ProvideValue(null) from code: a one-way binding to the Italian
    /// text of the AppResources key, formatted with StringFormat when given.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        static readonly CultureInfo Cultura = new CultureInfo("it-IT");

        public string Text { get; set; }

        public string StringFormat { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            string testo = AppResources.ResourceManager.GetString(Text, Cultura);
            return new Binding(".", BindingMode.OneWay, source: testo, stringFormat: StringFormat);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
