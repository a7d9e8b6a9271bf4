/*
 * Builds the row template for the subscriptions page: each row is a ViewCell holding a vertical
 * stack of four labels bound to an AbbonamentiGiftCardCliente item, plus a tap recognizer that
 * carries the tapped item.
 */
using ObneLin.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using static Xamarin.Forms.VisualStateManager;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\Abbonamenti\\ElencoAbbonamenti.xaml")]
    public partial class ElencoAbbonamenti : ContentPage
    {
        private DataTemplate CreaTemplateAbbonamento()
        {
            // The factory runs once per cell it creates, so each row gets its own labels and
            // recognizer.
            return new DataTemplate(() =>
            {
                var descrizione = new Label();
                // Bindings resolve against each cell's BindingContext, the list item.
                descrizione.SetBinding(Label.TextProperty, nameof(AbbonamentiGiftCardCliente.DescrizionePrestazione));

                var dataOra = new Label();
                dataOra.SetBinding(Label.TextProperty, nameof(AbbonamentiGiftCardCliente.DataOra));

                var quantita = new Label();
                quantita.SetBinding(Label.TextProperty, nameof(AbbonamentiGiftCardCliente.Quantita));

                var quantitaConsumata = new Label();
                quantitaConsumata.SetBinding(Label.TextProperty, nameof(AbbonamentiGiftCardCliente.QuantitaConsumata));

                var contenitore = new StackLayout
                {
                    Children = { descrizione, dataOra, quantita, quantitaConsumata }
                };

                var tocco = new TapGestureRecognizer();
                // The "." path binds the parameter to the whole item rather than one property.
                tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                contenitore.GestureRecognizers.Add(tocco);

                // ViewCell wraps the stack because cell-based lists expect a Cell.
                return new ViewCell { View = contenitore };
            });
        }
    }
}
