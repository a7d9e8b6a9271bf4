/*
 * Builds, in code, one list row whose content comes entirely from bindings to its binding context:
 * Locked, DataOra, Immagine, Prestazione, Note and Postazione. CreaRigaPrenotazione lays the row
 * out as a five-column grid. It uses CreaIcona for the tinted SVG icons and CreaEtichetta for
 * labels styled from resources. Risorsa resolves converters, fonts and colours from the page's
 * resources first and the application's resources second. The row only shows data once it receives
 * a binding context, for example as an item template.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using ObneLin.Converters;
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        private View CreaRigaPrenotazione()
        {
            // Star columns share the width left after the fixed 40 column, with 10.5 stars in all.
            // On a 400-wide row, 360 remains, so the columns get about 34, 69, 86, 40 and 171. The
            // content spans the first three auto rows, and the fourth row holds only the
            // separator.
            var riga = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var tocco = new TapGestureRecognizer();
            // The command is looked up on the nearest ancestor whose binding context is a
            // GestionePrenotazioniViewModel, not on the row's own item. One page-level command
            // therefore serves every row.
            tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectItemCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(GestionePrenotazioniViewModel))));
            // The path "." passes the row's whole binding context as the command parameter, so the
            // command knows which item was tapped.
            tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            riga.GestureRecognizers.Add(tocco);

            // The lock and bin icons share the cell at column 0 across three rows. Their
            // visibility bindings both read Locked, the bin's through NotBooleanConverter.
            var iconaLucchetto = CreaIcona("resource://ObneLin.Resources.lock.svg", 20, new Thickness(5, 0, 0, 0), LayoutOptions.Start);
            iconaLucchetto.SetBinding(VisualElement.IsVisibleProperty, new Binding("Locked"));
            Grid.SetRowSpan(iconaLucchetto, 3);
            riga.Children.Add(iconaLucchetto);

            var iconaCestino = CreaIcona("resource://ObneLin.Resources.garbage.svg", 20, new Thickness(5, 0, 0, 0), LayoutOptions.Start);
            iconaCestino.SetBinding(VisualElement.IsVisibleProperty, new Binding("Locked", converter: new NotBooleanConverter()));
            Grid.SetRowSpan(iconaCestino, 3);
            riga.Children.Add(iconaCestino);

            // This stack centres in column 1 and holds three labels formatted from the same
            // DataOra value by different converters.
            var data = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRowSpan(data, 3);
            Grid.SetColumn(data, 1);

            var giornoSettimana = CreaEtichetta(new Thickness(5, 0, 2, 0), LayoutOptions.Start, LayoutOptions.End, NamedSize.Small);
            // The cast throws InvalidCastException if the resource under this key is not an
            // IValueConverter.
            giornoSettimana.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToWeekDayString")));
            data.Children.Add(giornoSettimana);

            var giorno = CreaEtichetta(new Thickness(5, 0, 2, 0), LayoutOptions.Center, LayoutOptions.End, NamedSize.Medium);
            giorno.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToDayString")));
            data.Children.Add(giorno);

            var mese = CreaEtichetta(new Thickness(5, 0, 2, 0), LayoutOptions.Start, LayoutOptions.Start, NamedSize.Small);
            mese.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToMonthString")));
            data.Children.Add(mese);

            riga.Children.Add(data);

            var ora = CreaEtichetta(new Thickness(0, 0, 0, 0), LayoutOptions.Center, LayoutOptions.Center, NamedSize.Large);
            ora.SetBinding(Label.TextProperty, new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToTimeString")));

            // The borderless, shadowless, transparent Frame with no padding only wraps the time
            // label so it can be centred vertically across the three rows of column 2.
            var cornice = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Content = ora
            };
            Grid.SetRowSpan(cornice, 3);
            Grid.SetColumn(cornice, 2);
            riga.Children.Add(cornice);

            // DownsampleToViewSize decodes the image at the 30×30 requested size rather than at
            // its source size.
            var immagine = new SvgCachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true
            };
            immagine.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Immagine"));
            // The solid-colour tint paints every visible pixel of the image black, whatever
            // colours the source has.
            immagine.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#000000" });
            Grid.SetRowSpan(immagine, 3);
            Grid.SetColumn(immagine, 3);
            riga.Children.Add(immagine);

            // Column 4 stacks three labels, each limited to one line, so the row height stays the
            // same whatever the text length.
            var dettagli = new StackLayout();
            Grid.SetRowSpan(dettagli, 3);
            Grid.SetColumn(dettagli, 4);

            var prestazione = CreaEtichetta(new Thickness(0, 0, 0, 0), LayoutOptions.StartAndExpand, LayoutOptions.Center, NamedSize.Medium);
            prestazione.MaxLines = 1;
            prestazione.SetBinding(Label.TextProperty, new Binding("Prestazione"));
            dettagli.Children.Add(prestazione);

            var note = CreaEtichetta(new Thickness(0, 0, 0, 0), LayoutOptions.Start, LayoutOptions.Center, NamedSize.Small);
            note.MaxLines = 1;
            note.SetBinding(Label.TextProperty, new Binding("Note"));
            dettagli.Children.Add(note);

            var postazione = CreaEtichetta(new Thickness(0, 0, 0, 0), LayoutOptions.Start, LayoutOptions.Center, NamedSize.Small);
            postazione.LineBreakMode = LineBreakMode.TailTruncation;
            postazione.MaxLines = 1;
            postazione.SetBinding(Label.TextProperty, new Binding("Postazione"));
            dettagli.Children.Add(postazione);

            riga.Children.Add(dettagli);

            var separatore = new BoxView
            {
                HeightRequest = 0.5,
                Margin = new Thickness(0, 10, 0, 5),
                BackgroundColor = (Color)Risorsa("ColoreBarraSeparazione")
            };
            // Row 3 holds only this separator, so it sits below the content, spans all five
            // columns and divides consecutive rows.
            Grid.SetRow(separatore, 3);
            Grid.SetColumnSpan(separatore, 5);
            riga.Children.Add(separatore);

            return riga;
        }

        /// <summary>
        /// Turns a resource URI string into an ImageSource through FFImageLoading's converter and
        /// tints it black. It reads no resources, so it can be static.
        /// </summary>
        private static SvgCachedImage CreaIcona(string sorgente, double lato, Thickness margine, LayoutOptions orizzontale)
        {
            var icona = new SvgCachedImage
            {
                WidthRequest = lato,
                HeightRequest = lato,
                Margin = margine,
                HorizontalOptions = orizzontale,
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(sorgente)
            };
            icona.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#000000" });
            return icona;
        }

        /// <summary>
        /// The font family and text colour come from resource keys via Risorsa, and the size from
        /// the platform's named size for Label. A missing key or a wrong type fails here, while the
        /// row is being built.
        /// </summary>
        private Label CreaEtichetta(Thickness margine, LayoutOptions orizzontale, LayoutOptions verticale, NamedSize dimensione)
        {
            return new Label
            {
                Margin = margine,
                HorizontalOptions = orizzontale,
                VerticalOptions = verticale,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(dimensione, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
        }

        /// <summary>
        /// The page's own dictionary takes precedence, so a page-level entry overrides an
        /// application-level one with the same key.
        /// </summary>
        private object Risorsa(string chiave)
        {
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;
            // The ResourceDictionary indexer throws KeyNotFoundException when the key is absent
            // from the application resources too.
            return Application.Current.Resources[chiave];
        }
    }
}
