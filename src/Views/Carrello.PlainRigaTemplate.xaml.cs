/*
 * Builds the row template for the cart list: for each row, Xamarin.Forms runs the factory, which
 * creates an image and four labels bound to that row's item and stacks them.
 */
using ObneLin.Models;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class Carrello : ContentPage
    {
        private static DataTemplate CreaTemplateRiga()
        {
            // The factory runs once per created row, so rows never share controls.
            return new DataTemplate(() =>
            {
                var immagine = new Image();
                // The nameof paths follow renames of RigaCarrello properties; values resolve
                // against the row's BindingContext.
                immagine.SetBinding(Image.SourceProperty, nameof(RigaCarrello.Immagine));

                var descrizione = new Label();
                descrizione.SetBinding(Label.TextProperty, nameof(RigaCarrello.Descrizione));

                var prezzo = new Label();
                prezzo.SetBinding(Label.TextProperty, nameof(RigaCarrello.Prezzo));

                var quantita = new Label();
                quantita.SetBinding(Label.TextProperty, nameof(RigaCarrello.Quantita));

                var importo = new Label();
                importo.SetBinding(Label.TextProperty, nameof(RigaCarrello.Importo));

                // StackLayout is vertical by default, so this order is the top-to-bottom display
                // order.
                return new StackLayout
                {
                    Children =
                    {
                        immagine,
                        descrizione,
                        prezzo,
                        quantita,
                        importo
                    }
                };
            });
        }
    }
}
