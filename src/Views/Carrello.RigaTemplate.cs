/*
 * Builds in code the visual tree for one cart row. The result is a grid with an 80-unit image
 * column and a star-sized text column. Its labels bind to the row's Descrizione, Prezzo, Quantita
 * and Importo, and to translated captions. A tap anywhere on the row sends its binding context to
 * SelectItemCommand on the nearest ancestor whose binding context is a CarrelloViewModel. Each
 * call to LoadDataTemplate builds a new grid, using CreaEtichetta for every label and Traduci for
 * every caption.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ObneLin.Helpers;
using ObneLin.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class Carrello : ContentPage
    {
        private sealed class RigaCarrelloTemplate
        {
            internal object LoadDataTemplate()
            {
                // Rows 0 to 2 are fixed at 40, 20 and 20, totalling 80 to match the 80 by 80
                // background box that spans them. Row 3 is auto-sized and holds only the spacer.
                var griglia = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(80) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(40) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var tocco = new TapGestureRecognizer();
                // The row's own binding context does not carry the command, so the source walks up
                // the tree to the first ancestor whose binding context is a CarrelloViewModel. The
                // row's own context then travels as the parameter through the "." binding.
                tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CarrelloViewModel))));
                tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The recognizer sits on the grid, so a tap on the image, the text or the spacer
                // all trigger the same command.
                griglia.GestureRecognizers.Add(tocco);

                var sfondo = new BoxView
                {
                    WidthRequest = 80,
                    HeightRequest = 80,
                    CornerRadius = new CornerRadius(20, 0, 0, 0)
                };
                // Background and image sit in column 0 by default and span rows 0 to 2, the full
                // 80 units.
                Grid.SetRowSpan(sfondo, 3);
                // As a dynamic resource, the colour follows any later change to the
                // ColoreBoxArticolo resource.
                sfondo.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColoreBoxArticolo");
                griglia.Children.Add(sfondo);

                // At 65 units and centred, the image leaves a 7.5-unit border of background on
                // each side of the 80-unit box. DownsampleToViewSize decodes it at that size.
                var immagine = new SvgCachedImage
                {
                    WidthRequest = 65,
                    HeightRequest = 65,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true
                };
                Grid.SetRowSpan(immagine, 3);
                immagine.SetBinding(CachedImage.SourceProperty, "Immagine");
                // Grid children added later draw on top, so the image must come after the
                // background box.
                griglia.Children.Add(immagine);

                // Stays in row 0 by default, the 40-unit row, aligned to its top.
                var descrizione = CreaEtichetta(NamedSize.Medium, "ColoreTesto");
                Grid.SetColumn(descrizione, 1);
                descrizione.Margin = new Thickness(10, 0, 0, 0);
                descrizione.VerticalOptions = LayoutOptions.Start;
                descrizione.SetBinding(Label.TextProperty, "Descrizione");
                griglia.Children.Add(descrizione);

                var rigaPrezzo = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(10, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(rigaPrezzo, 1);
                Grid.SetColumn(rigaPrezzo, 1);

                var etichettaPrezzo = CreaEtichetta(NamedSize.Small, "ColoreTesto");
                etichettaPrezzo.Margin = new Thickness(0, 0, 5, 0);
                etichettaPrezzo.VerticalOptions = LayoutOptions.Start;
                // The caption comes from the translation binding for the key, not from a property
                // of the row item.
                etichettaPrezzo.SetBinding(Label.TextProperty, Traduci("Prezzo"));
                rigaPrezzo.Children.Add(etichettaPrezzo);

                var prezzo = CreaEtichetta(NamedSize.Small, "Giallo");
                prezzo.SetBinding(Label.TextProperty, "Prezzo");
                rigaPrezzo.Children.Add(prezzo);

                var euroPrezzo = CreaEtichetta(NamedSize.Small, "Giallo");
                euroPrezzo.SetBinding(Label.TextProperty, Traduci("SimboloEuro"));
                rigaPrezzo.Children.Add(euroPrezzo);

                griglia.Children.Add(rigaPrezzo);

                // This stack has no left margin of its own. Each inner group adds a 10-unit left
                // margin instead.
                var rigaTotali = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(rigaTotali, 2);
                Grid.SetColumn(rigaTotali, 1);

                var gruppoQuantita = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(10, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };

                var etichettaQuantita = CreaEtichetta(NamedSize.Small, "ColoreTesto");
                etichettaQuantita.SetBinding(Label.TextProperty, Traduci("QuantitaBreve"));
                gruppoQuantita.Children.Add(etichettaQuantita);

                var quantita = CreaEtichetta(NamedSize.Small, "Giallo");
                quantita.Margin = new Thickness(5, 0, 0, 0);
                quantita.SetBinding(Label.TextProperty, "Quantita");
                gruppoQuantita.Children.Add(quantita);

                rigaTotali.Children.Add(gruppoQuantita);

                var gruppoImporto = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };

                var etichettaImporto = CreaEtichetta(NamedSize.Small, "ColoreTesto");
                etichettaImporto.Margin = new Thickness(10, 0, 5, 0);
                etichettaImporto.SetBinding(Label.TextProperty, Traduci("Importo"));
                gruppoImporto.Children.Add(etichettaImporto);

                var importo = CreaEtichetta(NamedSize.Small, "Giallo");
                importo.SetBinding(Label.TextProperty, "Importo");
                gruppoImporto.Children.Add(importo);

                var euroImporto = CreaEtichetta(NamedSize.Small, "Giallo");
                euroImporto.SetBinding(Label.TextProperty, Traduci("SimboloEuro"));
                gruppoImporto.Children.Add(euroImporto);

                rigaTotali.Children.Add(gruppoImporto);
                griglia.Children.Add(rigaTotali);

                // Spans both columns in the auto-sized row 3, so its 20-unit height becomes the
                // gap below each row.
                var spaziatore = new BoxView
                {
                    HeightRequest = 20,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(spaziatore, 3);
                Grid.SetColumnSpan(spaziatore, 2);
                griglia.Children.Add(spaziatore);

                return griglia;
            }

            /// <summary>
            /// Font size is resolved once, from the platform's named size. Font family and colour
            /// are dynamic resource keys, with ColoreTesto used for captions and Giallo for values.
            /// </summary>
            private static Label CreaEtichetta(NamedSize dimensione, string chiaveColore)
            {
                var etichetta = new Label
                {
                    FontSize = Device.GetNamedSize(dimensione, typeof(Label))
                };
                etichetta.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                etichetta.SetDynamicResource(Label.TextColorProperty, chiaveColore);
                return etichetta;
            }

            private static BindingBase Traduci(string chiave)
            {
                // Wraps the key in a TranslateExtension and returns its ProvideValue result as the
                // binding. It is called with a null service provider because no XAML parser is
                // involved.
                return new TranslateExtension { Text = chiave }.ProvideValue(null);
            }
        }
    }
}
