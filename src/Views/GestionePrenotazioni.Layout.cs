/*
 * Builds the bookings page in code: page resources, then a root grid holding a gradient and a
 * five-row content grid whose controls bind to the auto-wired view model. Row 3 holds both the
 * booking list and the empty-list message, shown alternately through ListaVuota and its negation.
 * The waiting animation spans all five rows and is added last, so it is drawn above them.
 */
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.Helpers;
using ObneLin.ViewModels;
using Lottie.Forms;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Syncfusion.XForms.Border;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        private SvgCachedImage NuovaPrenotazioneDaGestionePrenotazioni;

        /// <summary>
        /// The swipe-right command comes from calling the navigation markup extension directly,
        /// with DestinazioneValore as its service provider.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DateTimeOffsetToWeekDayString", new DateTimeOffsetToWeekDayStringShortConverter() },
                { "DateTimeOffsetToDayString", new DateTimeOffsetToDayStringConverter() },
                { "DateTimeOffsetToMonthString", new DateTimeOffsetToMonthStringConverter() },
                { "DateTimeOffsetToTimeString", new DateTimeOffsetToTimeStringConverter() }
            };
            BackgroundColor = Risorsa<Color>("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var radice = new Grid();

            var sfumatura = new BoxView();
            sfumatura.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            radice.Children.Add(sfumatura);

            var contenuto = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var scorriIndietro = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            var navigaAMainPage = new NavigateToExtension();
            navigaAMainPage.SetValue(NavigateToExtension.NameProperty, "MainPage");
            scorriIndietro.Command = ((IMarkupExtension<ICommand>)navigaAMainPage)
                .ProvideValue(new DestinazioneValore(scorriIndietro, SwipeGestureRecognizer.CommandProperty));
            contenuto.GestureRecognizers.Add(scorriIndietro);

            // Intestazione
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
            var animazioneIndietro = new ViewTappedButtonBehavior();
            animazioneIndietro.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            animazioneIndietro.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            pulsanteIndietro.Behaviors.Add(animazioneIndietro);
            pulsanteIndietro.Children.Add(new SvgCachedImage
            {
                Style = Risorsa<Style>("Back"),
                Source = ImmagineSvg("resource://ObneLin.Resources.back.svg")
            });
            intestazione.Children.Add(pulsanteIndietro);

            var titoloLeMie = new Label { Style = Risorsa<Style>("Titolo") };
            Grid.SetColumn(titoloLeMie, 1);
            titoloLeMie.SetBinding(Label.TextProperty, Traduci("LeMie", titoloLeMie));
            intestazione.Children.Add(titoloLeMie);

            contenuto.Children.Add(intestazione);

            var titoloPrenotazioni = new Label
            {
                Style = Risorsa<Style>("Titolo"),
                Margin = new Thickness(0, -17, 0, 0)
            };
            Grid.SetRow(titoloPrenotazioni, 1);
            titoloPrenotazioni.SetBinding(Label.TextProperty, Traduci("Prenotazioni", titoloPrenotazioni));
            contenuto.Children.Add(titoloPrenotazioni);

            // Ordinamenti
            var scorrimentoOrdinamenti = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(20, 30, 20, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(scorrimentoOrdinamenti, 2);
            scorrimentoOrdinamenti.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleStorico");

            var ordinamenti = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            ordinamenti.SetBinding(BindableLayout.ItemsSourceProperty, "ListaOrdinamenti");
            BindableLayout.SetItemTemplate(ordinamenti, new DataTemplate(LoadDataTemplate));
            scorrimentoOrdinamenti.Content = ordinamenti;
            contenuto.Children.Add(scorrimentoOrdinamenti);

            // Elenco prenotazioni
            var pannelloElenco = new StackLayout { Margin = new Thickness(5, 0, 5, 0) };
            Grid.SetRow(pannelloElenco, 3);
            pannelloElenco.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaVuota", converter: new NotBooleanConverter()));

            var messaggioCancellazione = new Label
            {
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Risorsa<string>("HelveticaNeue"),
                FontSize = Dimensione(NamedSize.Micro),
                TextColor = Risorsa<Color>("ColoreTesto")
            };
            messaggioCancellazione.SetBinding(Label.TextProperty, Traduci("CancellaPrenotazioneMsg", messaggioCancellazione));
            pannelloElenco.Children.Add(messaggioCancellazione);

            var aggiornamento = new RefreshView { Margin = new Thickness(25, 25, 0, 0) };
            aggiornamento.SetBinding(RefreshView.IsRefreshingProperty, "IsWaiting");
            aggiornamento.RefreshColor = Risorsa<Color>("Giallo");
            aggiornamento.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var elencoPrenotazioni = new CollectionView
            {
                BackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.None
            };
            elencoPrenotazioni.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");
            elencoPrenotazioni.ItemTemplate = new DataTemplate(CreaRigaPrenotazione);
            aggiornamento.Content = elencoPrenotazioni;
            pannelloElenco.Children.Add(aggiornamento);
            contenuto.Children.Add(pannelloElenco);

            // Lista vuota
            var pannelloVuoto = new StackLayout { Margin = new Thickness(5, 0, 0, 0) };
            Grid.SetRow(pannelloVuoto, 3);
            pannelloVuoto.SetBinding(VisualElement.IsVisibleProperty, "ListaVuota");

            var nessunaPrenotazione = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Risorsa<string>("HelveticaNeue"),
                FontSize = Dimensione(NamedSize.Large),
                TextColor = Risorsa<Color>("Giallo")
            };
            nessunaPrenotazione.SetBinding(Label.TextProperty, Traduci("NessunaPrenotazione", nessunaPrenotazione));
            pannelloVuoto.Children.Add(nessunaPrenotazione);
            contenuto.Children.Add(pannelloVuoto);

            // Nuova prenotazione
            NuovaPrenotazioneDaGestionePrenotazioni = new SvgCachedImage
            {
                StyleId = "NuovaPrenotazioneDaGestionePrenotazioni",
                Style = Risorsa<Style>("Plus"),
                Margin = new Thickness(0, 0, 20, 20),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Source = ImmagineSvg("resource://ObneLin.Resources.plus.svg")
            };
            Grid.SetRow(NuovaPrenotazioneDaGestionePrenotazioni, 3);
            NuovaPrenotazioneDaGestionePrenotazioni.SetBinding(VisualElement.IsVisibleProperty, "IsVisiblePrenota");

            var animazioneNuova = new ViewTappedButtonBehavior();
            animazioneNuova.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            NuovaPrenotazioneDaGestionePrenotazioni.Behaviors.Add(animazioneNuova);

            var toccoNuova = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            toccoNuova.Tapped += NuovaPrenotazioneDaGestionePrenotazioni_Tapped;
            toccoNuova.SetBinding(TapGestureRecognizer.CommandProperty, "AddCommand");
            NuovaPrenotazioneDaGestionePrenotazioni.GestureRecognizers.Add(toccoNuova);
            contenuto.Children.Add(NuovaPrenotazioneDaGestionePrenotazioni);

            // Cancella tutto
            var bordoCancellaTutto = new SfBorder
            {
                HeightRequest = 70,
                Margin = new Thickness(20),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Red,
                BorderWidth = 0.5
            };
            Grid.SetRow(bordoCancellaTutto, 4);
            bordoCancellaTutto.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleBtnCancellaTutto");

            var cancellaTutto = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Risorsa<string>("HelveticaNeue"),
                FontSize = Dimensione(NamedSize.Medium),
                TextColor = Color.Red
            };
            cancellaTutto.SetBinding(Label.TextProperty, Traduci("CancellaTutteLePrenotazioni", cancellaTutto));

            var animazioneCancellaTutto = new ViewTappedButtonBehavior();
            animazioneCancellaTutto.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            animazioneCancellaTutto.SetBinding(ViewTappedButtonBehavior.CommandProperty, "CancellaTutteLePrenotazioniCommand");
            cancellaTutto.Behaviors.Add(animazioneCancellaTutto);
            bordoCancellaTutto.Content = cancellaTutto;
            contenuto.Children.Add(bordoCancellaTutto);

            // Attesa
            var attesa = new AnimationView();
            Grid.SetRowSpan(attesa, 5);
            attesa.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            attesa.Style = Risorsa<Style>("Waiting");
            attesa.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            contenuto.Children.Add(attesa);

            radice.Children.Add(contenuto);

            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            ((INameScope)nameScope).RegisterName("NuovaPrenotazioneDaGestionePrenotazioni", NuovaPrenotazioneDaGestionePrenotazioni);

            Content = radice;
        }

        private static T Risorsa<T>(string chiave) => (T)Application.Current.Resources[chiave];

        private static double Dimensione(NamedSize dimensione) => Device.GetNamedSize(dimensione, typeof(Label));

        private static ImageSource ImmagineSvg(string percorso) =>
            (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(percorso);

        /// <summary>
        /// Always targets Label.TextProperty, so it only suits labels.
        /// </summary>
        private static BindingBase Traduci(string chiave, BindableObject destinazione) =>
            new TranslateExtension { Text = chiave }
                .ProvideValue(new DestinazioneValore(destinazione, Label.TextProperty));

        private sealed class DestinazioneValore : IServiceProvider, IProvideValueTarget
        {
            public DestinazioneValore(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            /// <summary>
            /// Any service other than IProvideValueTarget yields null.
            /// </summary>
            public object GetService(Type serviceType) =>
                serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
