/*
 * Builds in code the list template for one line of a document. The template is a five-column grid:
 * quantity, then description, then three labelled rows for price, discount and amount, then a thin
 * separator under the item. CreaTemplateRigaDocumento returns a DataTemplate whose factory looks
 * up the font and the gold colour through TrovaRisorsa, which checks the page's resources before
 * the application's. Each label binds by property name (Quantita, Descrizione, Prezzo, Sconto,
 * Importo) against the BindingContext of the item it renders.
 */
using ObneLin.Services;
using Acr.UserDialogs;
using Prism.Navigation;
using Xamarin.Forms;
using ObneLin.UniversalMessage;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.CommunityToolkit.ObjectModel;
using ObneLin.Models;

namespace ObneLin.Views
{
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            // This must run before anything reads Resources, because entries declared in the
            // page's XAML are only added to that dictionary by this call.
            InitializeComponent();
        }

        /// <summary>
        /// Looks up a resource key in the page dictionary first, then in the application
        /// dictionary, so a page-level entry overrides a global one with the same key; returns null
        /// when neither has the key or there is no current application.
        /// </summary>
        private object TrovaRisorsa(string chiave)
        {
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;
            // It starts as null because the null-conditional call below may be skipped entirely,
            // and the variable must be definitely assigned; a missing key or missing application
            // then yields null.
            object globale = null;
            Application.Current?.Resources?.TryGetValue(chiave, out globale);
            return globale;
        }

        /// <summary>
        /// The lambda runs each time the template is instantiated, so every row gets its own set of
        /// controls and repeats its own resource lookups.
        /// </summary>
        private DataTemplate CreaTemplateRigaDocumento()
        {
            return new DataTemplate(() =>
            {
                // A missing font key gives null, which the string cast passes through, leaving the
                // labels on the default font. Unboxing null to Color throws, so ColoreTestiOro
                // must exist in one of the two dictionaries.
                var font = (string)TrovaRisorsa("HelveticaNeue");
                var oro = (Color)TrovaRisorsa("ColoreTestiOro");
                // The Micro size is computed once and shared by all of the caption, symbol and
                // value labels in columns 2 to 4.
                var micro = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                // Columns: 0 quantity (auto), 1 description (star, takes the remaining width), 2
                // caption, 3 currency or percent sign, 4 value with a fixed width of 50. Rows 0 to
                // 2 hold price, discount and amount; row 3 holds the separator.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 0, 0, 5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(50) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var quantita = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = 25,
                    TextColor = Color.White
                };
                quantita.SetBinding(Label.TextProperty, "Quantita");
                // Spanning rows 0 to 2 centres the quantity against the three value rows while
                // keeping it out of the separator row.
                Grid.SetRowSpan(quantita, 3);
                Grid.SetColumn(quantita, 0);
                grid.Children.Add(quantita);

                var descrizione = new Label
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.White
                };
                descrizione.SetBinding(Label.TextProperty, "Descrizione");
                // Like the quantity, the description spans the three value rows. Being the only
                // star column, it is the part that wraps or shrinks on narrow screens.
                Grid.SetRowSpan(descrizione, 3);
                Grid.SetColumn(descrizione, 1);
                grid.Children.Add(descrizione);

                // Captions are fixed text in gold in column 2; only the values in column 4 come
                // from bindings.
                var etichettaPrezzo = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = oro,
                    Text = "Prezzo"
                };
                Grid.SetColumn(etichettaPrezzo, 2);
                grid.Children.Add(etichettaPrezzo);

                var valutaPrezzo = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = Color.White,
                    Text = "€"
                };
                Grid.SetColumn(valutaPrezzo, 3);
                grid.Children.Add(valutaPrezzo);

                var prezzo = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = Color.White
                };
                // No string format or converter is set, so the text is whatever the bound value's
                // default string conversion produces.
                prezzo.SetBinding(Label.TextProperty, "Prezzo");
                Grid.SetColumn(prezzo, 4);
                grid.Children.Add(prezzo);

                var etichettaSconto = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = oro,
                    Text = "Sconto"
                };
                // Row 1 pairs the discount caption with the % sign in column 3 and the bound value
                // in column 4, mirroring the price row.
                Grid.SetRow(etichettaSconto, 1);
                Grid.SetColumn(etichettaSconto, 2);
                grid.Children.Add(etichettaSconto);

                var percentuale = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = Color.White,
                    Text = "%"
                };
                Grid.SetRow(percentuale, 1);
                Grid.SetColumn(percentuale, 3);
                grid.Children.Add(percentuale);

                var sconto = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = Color.White
                };
                sconto.SetBinding(Label.TextProperty, "Sconto");
                Grid.SetRow(sconto, 1);
                Grid.SetColumn(sconto, 4);
                grid.Children.Add(sconto);

                var etichettaImporto = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = oro,
                    Text = "Importo"
                };
                Grid.SetRow(etichettaImporto, 2);
                Grid.SetColumn(etichettaImporto, 2);
                grid.Children.Add(etichettaImporto);

                var valutaImporto = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = Color.White,
                    Text = "€"
                };
                Grid.SetRow(valutaImporto, 2);
                Grid.SetColumn(valutaImporto, 3);
                grid.Children.Add(valutaImporto);

                var importo = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = font,
                    FontSize = micro,
                    TextColor = Color.White
                };
                importo.SetBinding(Label.TextProperty, "Importo");
                Grid.SetRow(importo, 2);
                Grid.SetColumn(importo, 4);
                grid.Children.Add(importo);

                // The separator sits in row 3 and spans all five columns, so it runs the full item
                // width; the 5-unit top margin keeps it off the amount row.
                var separatore = new BoxView
                {
                    HeightRequest = 0.5,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.FromRgb(123, 174, 121)
                };
                Grid.SetRow(separatore, 3);
                Grid.SetColumnSpan(separatore, 5);
                grid.Children.Add(separatore);

                // The grid is the complete view for one item; the list supplies its
                // BindingContext, so the bindings are resolved only then.
                return grid;
            });
        }
    }
}
