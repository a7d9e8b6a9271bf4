/*
 * Builds the row template for document lines: each row is a one-row grid of five labels bound to a
 * line's quantity, description, price, discount and amount.
 */
using Xamarin.Forms;
using ObneLin.Business;
using Acr.UserDialogs;
using System.Drawing;
using Color = Xamarin.Forms.Color;
using Application = Xamarin.Forms.Application;


namespace ObneLin.Views
{
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using ObneLin.Models;

    public partial class DettaglioDocumento : ContentPage
    {
        private static DataTemplate CreaTemplateRigaDocumento()
        {
            // The factory runs for each cell created, so every row gets its own labels and grid.
            return new DataTemplate(() =>
            {
                var quantita = new Label();
                // The nameof path is resolved against each row's binding context at runtime.
                quantita.SetBinding(Label.TextProperty, nameof(RigaDocumento.Quantita));

                var descrizione = new Label();
                descrizione.SetBinding(Label.TextProperty, nameof(RigaDocumento.Descrizione));

                var prezzo = new Label();
                prezzo.SetBinding(Label.TextProperty, nameof(RigaDocumento.Prezzo));

                var sconto = new Label();
                sconto.SetBinding(Label.TextProperty, nameof(RigaDocumento.Sconto));

                var importo = new Label();
                importo.SetBinding(Label.TextProperty, nameof(RigaDocumento.Importo));

                // No column definitions are set, so the five columns come from the child positions
                // 0 to 4 on row 0.
                var griglia = new Grid();
                griglia.Children.Add(quantita, 0, 0);
                griglia.Children.Add(descrizione, 1, 0);
                griglia.Children.Add(prezzo, 2, 0);
                griglia.Children.Add(sconto, 3, 0);
                griglia.Children.Add(importo, 4, 0);

                // A ViewCell wrapper lets list views use the template.
                return new ViewCell { View = griglia };
            });
        }
    }
}
