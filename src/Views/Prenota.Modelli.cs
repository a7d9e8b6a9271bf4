/*
 * Builds in code the item views of the booking page: a step of the progress bar, a sort option
 * taken from a shared template, and a service row. Step and service views bind through nameof on
 * Step and Prestazione. Each service row looks up its tap command and the visibility of its
 * duration on the nearest PrenotaViewModel up the tree. The fixed price goes through a converter,
 * while the range and "from" prices use string formats.
 */
using FFImageLoading.Forms;
using ObneLin.Converters;
using ObneLin.Models;
using ObneLin.Resources;
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class Prenota : ContentPage
    {
        /// <summary>
        /// One step of the bar: a 2-unit coloured line above its two-line caption, 100 wide.
        /// </summary>
        private object LoadStepTemplate()
        {
            // Row 0 is Auto to fit the 2-unit line, and row 1 takes the rest for the caption; with
            // no spacing, the caption's 5-unit top margin is the only gap between them.
            var griglia = new Grid
            {
                RowSpacing = 0d,
                ColumnSpacing = 0d,
                WidthRequest = 100d,
                Margin = new Thickness(0d),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var linea = new BoxView { HeightRequest = 2d };
            // The line stays in row 0, and its opacity and colour bind to that step's own values.
            linea.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
            linea.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
            griglia.Children.Add(linea);

            var descrizione = new Label
            {
                Margin = new Thickness(0d, 5d, 0d, 0d),
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                TextColor = (Color)Application.Current.Resources["Giallo"]
            };
            // The caption goes in row 1 and shows at most two lines inside the 100-unit width, cut
            // with an ellipsis at the end beyond that.
            Grid.SetRow(descrizione, 1);
            descrizione.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
            griglia.Children.Add(descrizione);

            return griglia;
        }

        /// <summary>
        /// Calls CreaTemplateOrdinamento for each item and returns that template's content.
        /// </summary>
        private object LoadOrdinamentoTemplate()
        {
            return CreaTemplateOrdinamento().CreateContent();
        }

        /// <summary>
        /// One service of the list: its image, name (coloured when chosen), duration and price as
        /// its price type says (fixed, range or "from"); a tap chooses it.
        /// </summary>
        private object LoadPrestazioneTemplate()
        {
            // Column 0 is 50 wide for the image, which spans both rows; the name sits above the
            // duration in column 1; the prices span both rows in column 2 at their natural width.
            var griglia = new Grid
            {
                Padding = new Thickness(0d, 10d),
                ColumnSpacing = 10d,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50d) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The row's binding context is the service, so SelectItemCommand is found on the
            // nearest ancestor whose binding context is a PrenotaViewModel, and the service itself
            // is the parameter.
            var tocco = new TapGestureRecognizer();
            tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectItemCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaViewModel))));
            tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            griglia.GestureRecognizers.Add(tocco);

            var immagine = new CachedImage { WidthRequest = 50d, HeightRequest = 50d };
            Grid.SetRowSpan(immagine, 2);
            immagine.SetBinding(CachedImage.SourceProperty, nameof(Prestazione.Immagine));
            griglia.Children.Add(immagine);

            var descrizione = new Label { FontFamily = (string)Application.Current.Resources["HelveticaNeue"], FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            Grid.SetColumn(descrizione, 1);
            descrizione.SetBinding(Label.TextProperty, nameof(Prestazione.Descrizione));
            // The text colour binds to the service's ColoreTesto.
            descrizione.SetBinding(Label.TextColorProperty, nameof(Prestazione.ColoreTesto));
            griglia.Children.Add(descrizione);

            var durata = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black };
            Grid.SetRow(durata, 1);
            Grid.SetColumn(durata, 1);
            durata.SetBinding(Label.TextProperty, new Binding(nameof(Prestazione.NMinuti), stringFormat: "{0} " + AppResources.MinutiBreve));
            // This visibility binds to one value on the page's view model, not to the service, so
            // it hides or shows the duration for every row at once.
            durata.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsVisibleNMinuti",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaViewModel))));
            griglia.Children.Add(durata);

            var prezzi = new StackLayout { Spacing = 0d, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(prezzi, 2);
            Grid.SetRowSpan(prezzi, 2);

            var prezzoFisso = new Label { TextColor = Color.Black };
            // Only the fixed price goes through DecimalToCurrencyConverter; the two lines below
            // format the number themselves.
            prezzoFisso.SetBinding(Label.TextProperty, nameof(Prestazione.Prezzo), converter: new DecimalToCurrencyConverter());
            prezzoFisso.SetBinding(VisualElement.IsVisibleProperty, nameof(Prestazione.IsVisiblePrezzoFisso));
            prezzi.Children.Add(prezzoFisso);

            var prezzoIntervallo = new Label { TextColor = Color.Black };
            // {0} is Prezzo and {1} is PrezzoMax, each with two decimals in the current culture,
            // so 20 and 35 give the SimboloEuro text followed by " 20,00 - 35,00" in Italian.
            prezzoIntervallo.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings = { new Binding(nameof(Prestazione.Prezzo)), new Binding(nameof(Prestazione.PrezzoMax)) },
                StringFormat = AppResources.SimboloEuro + " {0:N2} - {1:N2}"
            });
            prezzoIntervallo.SetBinding(VisualElement.IsVisibleProperty, nameof(Prestazione.IsVisiblePrezzoIntervallo));
            prezzi.Children.Add(prezzoIntervallo);

            var prezzoDa = new Label { TextColor = Color.Black };
            // The DaMinuscolo word and the SimboloEuro text go before Prezzo, so a Prezzo of 15
            // ends in "15,00" in an Italian culture.
            prezzoDa.SetBinding(Label.TextProperty, new Binding(nameof(Prestazione.Prezzo), stringFormat: AppResources.DaMinuscolo + " " + AppResources.SimboloEuro + " {0:N2}"));
            prezzoDa.SetBinding(VisualElement.IsVisibleProperty, nameof(Prestazione.IsVisiblePrezzoApartireDa));
            prezzi.Children.Add(prezzoDa);
            griglia.Children.Add(prezzi);

            return griglia;
        }
    }
}
