/*
 * Builds in code the item views of the services price list: a group or sort option taken from a
 * shared template, and a service row. The service row is a four-column grid: a colour bar, an
 * image, the texts and the prices, each bound to the service that is the row's binding context.
 * The row's tap command comes from the nearest ListinoPrestazioniViewModel up the tree. The prices
 * are three stacked lines built by CreaPrezzo from CreaEtichettaPrezzo labels, and the service's
 * flags decide which of them show.
 */
using ObneLin.Converters;
using ObneLin.Resources;
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class ListinoPrestazioni : ContentPage
    {
        /// <summary>
        /// One option of the group or sort bar, from the styled template.
        /// </summary>
        private object LoadOrdinamentoItem() => CreaTemplateOrdinamento().CreateContent();

        /// <summary>
        /// One service of the list: the colour bar, the image, the description with its minutes
        /// and the price, shown fixed, as a range or "from" as the view model flags it. A tap opens
        /// the service's detail.
        /// </summary>
        private object LoadPrestazioneItem()
        {
            // Fonts and colours come from the application's resources, while the converters below
            // come from this page's own Resources, so each dictionary must hold the keys read from
            // it.
            var appResources = Application.Current.Resources;

            // The colour bar gets a fixed 5 units, the image and prices take their natural width,
            // and the texts take what is left; the margin spaces the rows 15 apart and keeps the
            // prices 20 from the right edge.
            var griglia = new Grid
            {
                ColumnSpacing = 10,
                Margin = new Thickness(0, 0, 20, 15),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // The row's binding context is the service, so the command is looked up on the nearest
            // ancestor whose binding context is a ListinoPrestazioniViewModel; "." passes the service.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectItemCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoPrestazioniViewModel))));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            griglia.GestureRecognizers.Add(tap);

            // The bar stays in column 0; Colore is a string that StringToColorConverter turns into
            // the bar's Color.
            var colore = new BoxView { CornerRadius = 2.5 };
            colore.SetBinding(BoxView.ColorProperty, new Binding("Colore", converter: new StringToColorConverter()));
            griglia.Children.Add(colore);

            var immagine = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(immagine, 1);
            immagine.SetBinding(Image.SourceProperty, "Immagine");
            // The image is hidden whenever the page's NotEmptyStringToBool converter gives false
            // for Immagine, so the Auto column takes no width from it.
            immagine.SetBinding(VisualElement.IsVisibleProperty, new Binding("Immagine", converter: (IValueConverter)Resources["NotEmptyStringToBool"]));
            griglia.Children.Add(immagine);

            var testi = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(testi, 2);

            var descrizione = new Label
            {
                FontFamily = (string)appResources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)appResources["ColoreTesto"]
            };
            descrizione.SetBinding(Label.TextProperty, "Descrizione");
            testi.Children.Add(descrizione);

            var minuti = new Label
            {
                FontFamily = (string)appResources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)appResources["GrigioChiaro"]
            };
            // With NMinuti at 30 the text is "30 " followed by the short word for minutes from
            // AppResources; its visibility comes from MoreThanZeroToBoolConverter on the same
            // value.
            minuti.SetBinding(Label.TextProperty, new Binding("NMinuti", stringFormat: "{0} " + AppResources.MinutiBreve));
            minuti.SetBinding(VisualElement.IsVisibleProperty, new Binding("NMinuti", converter: new MoreThanZeroToBoolConverter()));
            testi.Children.Add(minuti);
            griglia.Children.Add(testi);

            var prezzi = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(prezzi, 3);
            // All three lines are always built, and only their IsVisible flags on the service
            // choose what shows, so two true flags would show two prices at once; the fixed and
            // range lines have no word before them, and the "from" line starts with DaMinuscolo.
            prezzi.Children.Add(CreaPrezzo("IsVisiblePrezzoFisso", null, "Prezzo"));
            prezzi.Children.Add(CreaPrezzo("IsVisiblePrezzoIntervallo", null, "Prezzo", "PrezzoMax"));
            prezzi.Children.Add(CreaPrezzo("IsVisiblePrezzoApartireDa", AppResources.DaMinuscolo, "Prezzo"));
            griglia.Children.Add(prezzi);

            return griglia;
        }

        /// <summary>
        /// A price line shown when the flag is true: an optional word before it, then each amount in
        /// euro, joined by " - ".
        /// </summary>
        private View CreaPrezzo(string visibile, string prima, params string[] importi)
        {
            // The line sits at the right; its visibility binds to the property that visibile names
            // on the service.
            var riga = new StackLayout { Spacing = 4, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
            riga.SetBinding(VisualElement.IsVisibleProperty, visibile);

            if (prima != null)
            {
                riga.Children.Add(CreaEtichettaPrezzo(prima));
            }
            // Any amount after the first gets a "-" label before it, so ("Prezzo", "PrezzoMax")
            // gives amount, "-", amount, and a single name gives only the amount.
            for (int i = 0; i < importi.Length; i++)
            {
                if (i > 0)
                {
                    riga.Children.Add(CreaEtichettaPrezzo("-"));
                }
                // The label starts with no text and gets it from the binding through the page's
                // DecimalToCurrency converter.
                var importo = CreaEtichettaPrezzo(null);
                importo.SetBinding(Label.TextProperty, new Binding(importi[i], converter: (IValueConverter)Resources["DecimalToCurrency"]));
                riga.Children.Add(importo);
            }
            return riga;
        }

        /// <summary>
        /// Static, so it reads its resources from Application.Current; every price label, including
        /// the word and the dash, shares the medium size and the Giallo colour.
        /// </summary>
        private static Label CreaEtichettaPrezzo(string testo)
        {
            return new Label
            {
                Text = testo,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Giallo"]
            };
        }
    }
}
