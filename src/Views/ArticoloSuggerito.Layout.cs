/*
 * Builds the article page in code and binds each element to ArticoloSuggeritoViewModel by property
 * name. InitializeComponent lays out the page through small helpers that make bound labels,
 * command buttons and total rows. The options are drawn with PagamentoMerceTemplate, with this
 * page as its root. Once the binding context is set, the page gives the view model a command that
 * shakes the quantity field.
 */
using ObneLin.Converters;
using ObneLin.Helpers;
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class ArticoloSuggerito
    {
        private sealed partial class PagamentoMerceTemplate
        {
            internal object[] parentValues;
            internal ArticoloSuggerito root;
        }

        /// <summary>
        /// Kept as a field so the shake command can still reach it after layout.
        /// </summary>
        private Entry entryQuantita;

        /// <summary>
        /// Builds the page from what ArticoloSuggeritoViewModel binds: the article with its price
        /// and suggestion, the quantity, the payment/delivery options (rows of
        /// PagamentoMerceTemplate), the totals, and Compra / Annulla.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)Application.Current.Resources["Nero"];
            NavigationPage.SetHasNavigationBar(this, false);

            var titolo = new Label { Style = (Style)Application.Current.Resources["Titolo"], FontSize = 25 };
            titolo.SetBinding(Label.TextProperty, "Descrizione");

            var foto = new Image { HeightRequest = 150 };
            foto.SetBinding(Image.SourceProperty, "FotoArticolo");
            var riquadroFoto = new Frame { Padding = 10, HasShadow = false, Content = foto };
            riquadroFoto.SetBinding(BackgroundColorProperty, new Binding("Colore", converter: new StringToColorConverter()));

            var suggerimento = Testo("Suggerimento");
            suggerimento.FontAttributes = FontAttributes.Italic;

            var prezzo = Testo("PrezzoVendita", "{0} €");
            prezzo.SetBinding(IsVisibleProperty, new Binding("InOfferta", converter: new NotBooleanConverter()));
            var prezzoInOfferta = Testo("PrezzoVenditaInOfferta", "{0} €");
            var prezzoPieno = Testo("PrezzoVendita", "{0} €");
            prezzoPieno.TextDecorations = TextDecorations.Strikethrough;
            var offerta = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { prezzoInOfferta, prezzoPieno } };
            offerta.SetBinding(IsVisibleProperty, "InOfferta");

            var maggioriInfo = new Button { Text = "Maggiori informazioni" };
            maggioriInfo.SetBinding(Button.CommandProperty, "MaggioriInfoCommand");
            maggioriInfo.SetBinding(IsVisibleProperty, "IsVisibleMaggioriInfo");

            entryQuantita = new Entry { WidthRequest = 60, Keyboard = Keyboard.Numeric, BackgroundColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            entryQuantita.SetBinding(Entry.TextProperty, "Quantita");
            var quantita = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { Pulsante("−", "MinusCommand"), entryQuantita, Pulsante("+", "PlusCommand") }
            };

            var pagamento = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, HeightRequest = 50 };
            pagamento.SetBinding(BindableLayout.ItemsSourceProperty, "ListaPagamentoMerce");
            BindableLayout.SetItemTemplate(pagamento, new DataTemplate(new PagamentoMerceTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate));

            var totali = new StackLayout
            {
                Children =
                {
                    Totale(Traduci("Articoli"), "TotaleArticoli"),
                    Totale(new Binding(".", source: "Spese di trasporto"), "SpeseTrasporto"),
                    Totale(Traduci("Totale"), "TotaleDocumento")
                }
            };

            var annulla = Pulsante(null, "AnnullaCommand");
            annulla.SetBinding(Button.TextProperty, Traduci("Annulla"));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 20,
                    Spacing = 10,
                    Children =
                    {
                        titolo, riquadroFoto, suggerimento, prezzo, offerta, Testo("DescrizioneLunga"), maggioriInfo,
                        quantita, pagamento, totali, Pulsante("Compra", "CompraCommand"), annulla
                    }
                }
            };
        }

        /// <summary>
        /// Hands the view model the shake of the quantity, which it runs when a quantity is refused.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only an ArticoloSuggeritoViewModel context gets the command, and it relies on
            // InitializeComponent having already created entryQuantita.
            if (BindingContext is ArticoloSuggeritoViewModel vm)
                vm.ShakeCommandQ = new Command(async () => await DettaglioArticolo.Scuoti(entryQuantita));
        }

        private static Label Testo(string percorso, string formato = null)
        {
            var label = new Label { TextColor = (Color)Application.Current.Resources["Giallo"] };
            label.SetBinding(Label.TextProperty, percorso, stringFormat: formato);
            return label;
        }

        private static Button Pulsante(string testo, string comando)
        {
            var button = new Button { Text = testo };
            button.SetBinding(Button.CommandProperty, comando);
            return button;
        }

        private static View Totale(BindingBase didascalia, string percorso)
        {
            var testo = new Label { TextColor = (Color)Application.Current.Resources["ColoreTesto"] };
            testo.SetBinding(Label.TextProperty, didascalia);
            // Each total uses the current culture's currency format, while the price labels use
            // the "{0} €" pattern.
            var valore = Testo(percorso, "{0:C}");
            valore.HorizontalOptions = LayoutOptions.EndAndExpand;
            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { testo, valore } };
        }

        private static BindingBase Traduci(string chiave)
        {
            // The translation binding is produced here with no service provider.
            return new TranslateExtension { Text = chiave }.ProvideValue(null);
        }
    }
}
