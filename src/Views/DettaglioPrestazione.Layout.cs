/*
 * Builds the service detail page in code, with a header holding a back button and a title above a
 * scrolling grid of image, description, price, duration, long text and photo carousel, all bound
 * to the autowired view model.
 */
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.Helpers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPrestazione : ContentPage
    {
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DecimalToCurrency", new DecimalToCurrencyConverter() },
                { "DecimalToIntPart", new DecimalToIntPartConverter() },
                { "DecimalToDecimalPart", new DecimalToDecimalPartConverter() }
            };

            BackgroundColor = (Color)Risorsa("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var sfumatura = new BoxView();
            sfumatura.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");

            var contenuto = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            var swipeIndietro = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeIndietro.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            contenuto.GestureRecognizers.Add(swipeIndietro);

            // Intestazione con pulsante indietro e titolo
            var intestazione = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            var pulsanteIndietro = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var comportamentoIndietro = new ViewTappedButtonBehavior();
            comportamentoIndietro.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            comportamentoIndietro.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            pulsanteIndietro.Behaviors.Add(comportamentoIndietro);
            pulsanteIndietro.Children.Add(new SvgCachedImage { Style = (Style)Risorsa("Back") });
            intestazione.Children.Add(pulsanteIndietro);

            var titolo = new Label { Style = (Style)Risorsa("Titolo") };
            Grid.SetColumn(titolo, 1);
            titolo.SetBinding(Label.TextProperty, Traduci("Prestazione"));
            intestazione.Children.Add(titolo);

            contenuto.Children.Add(intestazione);

            var scroll = new ScrollView
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(scroll, 1);

            var dettaglio = new Grid
            {
                RowSpacing = 5,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            for (int i = 0; i < 7; i++)
                dettaglio.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var immagine = new SvgCachedImage
            {
                WidthRequest = 100,
                HeightRequest = 100,
                Margin = new Thickness(0, 30, 0, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            immagine.SetBinding(CachedImage.SourceProperty, "Immagine");
            immagine.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#000000" });
            dettaglio.Children.Add(immagine);

            var descrizione = new Label
            {
                Margin = new Thickness(0, 15, 0, 15),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            Grid.SetRow(descrizione, 1);
            descrizione.SetBinding(Label.TextProperty, "Descrizione");
            dettaglio.Children.Add(descrizione);

            // Prezzo
            var prezzo = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 3, 15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(prezzo, 2);
            prezzo.SetBinding(VisualElement.IsVisibleProperty, new Binding("Prezzo", converter: new MoreThanZeroToBoolConverter()));

            var valorePrezzo = new Label
            {
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            valorePrezzo.SetBinding(Label.TextProperty, "Prezzo");
            prezzo.Children.Add(valorePrezzo);

            var simboloEuro = new Label
            {
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            simboloEuro.SetBinding(Label.TextProperty, Traduci("SimboloEuro"));
            prezzo.Children.Add(simboloEuro);

            dettaglio.Children.Add(prezzo);

            // Durata
            var durata = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(durata, 3);
            durata.SetBinding(VisualElement.IsVisibleProperty, new Binding("NMinuti", converter: new MoreThanZeroToBoolConverter()));

            var minuti = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            minuti.SetBinding(Label.TextProperty, "NMinuti");
            durata.Children.Add(minuti);

            var minutiBreve = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            minutiBreve.SetBinding(Label.TextProperty, Traduci("MinutiBreve"));
            durata.Children.Add(minutiBreve);

            dettaglio.Children.Add(durata);

            var descrizioneLunga = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)Risorsa("ColoreTesto")
            };
            Grid.SetRow(descrizioneLunga, 4);
            descrizioneLunga.SetBinding(Label.TextProperty, "DescrizioneLunga");
            dettaglio.Children.Add(descrizioneLunga);

            // Galleria foto
            var galleria = new StackLayout { IsVisible = true };
            Grid.SetRow(galleria, 5);

            indicatorView = new IndicatorView
            {
                StyleId = "indicatorView",
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HideSingle = true,
                IndicatorColor = (Color)Risorsa("GrigioChiaro"),
                IndicatorSize = 10,
                IndicatorsShape = IndicatorShape.Circle,
                SelectedIndicatorColor = (Color)Risorsa("Giallo")
            };
            Grid.SetRow(indicatorView, 6);
            indicatorView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleListaFoto");

            var carosello = new CarouselView
            {
                HeightRequest = 400,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                IndicatorView = indicatorView,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    ItemSpacing = 1,
                    SnapPointsAlignment = SnapPointsAlignment.Center,
                    SnapPointsType = SnapPointsType.MandatorySingle
                },
                ItemTemplate = new DataTemplate(CreaTemplateFoto)
            };
            carosello.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleListaFoto");
            carosello.SetBinding(ItemsView.ItemsSourceProperty, "ListaFoto");
            galleria.Children.Add(carosello);
            galleria.Children.Add(indicatorView);

            dettaglio.Children.Add(galleria);

            scroll.Content = dettaglio;
            contenuto.Children.Add(scroll);

            var radice = new Grid();
            radice.Children.Add(sfumatura);
            radice.Children.Add(contenuto);

            Content = radice;
        }

        /// <summary>
        /// Reads from the application-wide resources, not the page's own dictionary.
        /// </summary>
        private static object Risorsa(string chiave)
        {
            return Application.Current.Resources[chiave];
        }

        private static BindingBase Traduci(string chiave)
        {
            // Turns the key into a binding through the translate extension, which is given no
            // service provider.
            return new TranslateExtension { Text = chiave }.ProvideValue(null);
        }
    }
}
