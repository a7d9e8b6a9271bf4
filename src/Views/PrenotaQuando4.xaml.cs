/*
 * Builds a booking screen in code: a header with a back button, a translated title, a connection
 * dot and a countdown timer, then a row of step markers and a horizontal list of dates. Every
 * control is bound by name to properties and commands of the view model that Prism autowires. The
 * constructor builds the tree and reports any exception to analytics instead of throwing it. More
 * dates are requested through AggiungiDataCommand once scrolling comes within three items of the
 * list's end.
 */
using System;
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.Helpers;
using ObneLin.ViewModels;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
#pragma warning disable CS0436 // Il tipo in conflitto viene ignorato
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaQuando4 : ContentPage
    {
        private AnimationView Animation;

        public PrenotaQuando4()
        {
            try
            {
                InitializeComponent();

                //// settiamo che la vm usera' la navigation
                this.On<iOS>().SetUseSafeArea(true);
                SetValue(Prism.Navigation.XamlNav.NavigationPersistProperty, "true");
                SetValue(Prism.Mvvm.ViewModelLocator.AutowireViewModelProperty, true);
                SetValue(Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
            }
            catch(Exception ex)
            {
                ObneLin.Helpers.FirebaseAnalyticsHelper.InviaErroreInPagina("Apertura pagina", "PrenotaQuando4", ex);
            }
        }

        private static object Risorsa(string chiave)
        {
            return Xamarin.Forms.Application.Current.Resources[chiave];
        }

        /// <summary>
        /// Turns an embedded-resource path into an ImageSource through the FFImageLoading
        /// converter, so SvgCachedImage can load the SVG.
        /// </summary>
        private static ImageSource Svg(string percorso)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(percorso);
        }

        private void InitializeComponent()
        {
            //// impostazioni della pagina
            BackgroundColor = (Color)Risorsa("Nero");
            this.On<iOS>().SetUseSafeArea(true);
            SetValue(Prism.Mvvm.ViewModelLocator.AutowireViewModelProperty, true);
            SetValue(Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);

            var radice = new Grid();

            //// sfondo sfumato
            var sfondo = new BoxView();
            sfondo.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "Sfumatura");
            radice.Children.Add(sfondo);

            var corpo = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = 80 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            //// intestazione con indietro, titolo, connessione e timer
            var intestazione = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };
            Grid.SetColumnSpan(intestazione, 5);

            var indietro = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var tapIndietro = new ViewTappedButtonBehavior();
            tapIndietro.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            tapIndietro.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("BackCommand"));
            indietro.Behaviors.Add(tapIndietro);
            indietro.Children.Add(new SvgCachedImage
            {
                Style = (Style)Risorsa("Back"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = Svg("resource://ObneLin.Resources.back.svg")
            });
            intestazione.Children.Add(indietro);

            var titolo = new Label { Style = (Style)Risorsa("Titolo") };
            Grid.SetColumn(titolo, 1);
            titolo.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Quando" }.ProvideValue(null));
            intestazione.Children.Add(titolo);

            var connessioneNonVisibile = new BoxView
            {
                WidthRequest = 4,
                HeightRequest = 4,
                Margin = new Thickness(0, 4, 2, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = new CornerRadius(2)
            };
            Grid.SetColumn(connessioneNonVisibile, 2);
            connessioneNonVisibile.SetBinding(BoxView.IsVisibleProperty, new Binding("IsVisibleConnessioneSignalR", converter: new NotBooleanConverter()));
            connessioneNonVisibile.SetBinding(BoxView.BackgroundColorProperty, new Binding("ConnessioneSignalRColor"));
            intestazione.Children.Add(connessioneNonVisibile);

            var connessione = new BoxView
            {
                WidthRequest = 4,
                HeightRequest = 4,
                Margin = new Thickness(0, 2, 2, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = new CornerRadius(2)
            };
            Grid.SetColumn(connessione, 2);
            connessione.SetBinding(BoxView.IsVisibleProperty, new Binding("IsVisibleConnessioneSignalR"));
            connessione.SetBinding(BoxView.BackgroundColorProperty, new Binding("ConnessioneSignalRColor"));
            intestazione.Children.Add(connessione);

            //// timer
            var timer = new StackLayout
            {
                WidthRequest = 45,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 15, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(timer, 2);
            timer.SetBinding(StackLayout.IsVisibleProperty, new Binding("TimerIsActive"));
            timer.SetBinding(StackLayout.BackgroundColorProperty, new Binding("TimerTextColor"));

            var orologioNero = new SvgCachedImage
            {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = Svg("resource://ObneLin.Resources.clockblack.svg")
            };
            orologioNero.SetBinding(SvgCachedImage.IsVisibleProperty, new Binding("IsVisibleClockBlack"));
            timer.Children.Add(orologioNero);

            var orologio = new SvgCachedImage
            {
                WidthRequest = 15,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = Svg("resource://ObneLin.Resources.clock.svg")
            };
            orologio.SetBinding(SvgCachedImage.IsVisibleProperty, new Binding("IsVisibleClockBlack", converter: new NotBooleanConverter()));
            timer.Children.Add(orologio);

            var tempo = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Risorsa("HelveticaNeue")
            };
            tempo.SetBinding(Label.TextColorProperty, new Binding("ColoreTestoTimer"));
            tempo.SetBinding(Label.TextProperty, new Binding("Time", BindingMode.TwoWay, stringFormat: "{0}\""));
            timer.Children.Add(tempo);

            intestazione.Children.Add(timer);
            corpo.Children.Add(intestazione);

            //// step della prenotazione
            var steps = new StackLayout
            {
                HeightRequest = 2,
                Margin = new Thickness(10, 30, 10, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(steps, 1);
            Grid.SetColumnSpan(steps, 5);
            steps.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ListaStepsDaVisualizzare"));
            BindableLayout.SetItemTemplate(steps, CreaTemplateStep());
            corpo.Children.Add(steps);

            //// elenco delle date, caricate man mano
            var elencoDate = new CollectionView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RemainingItemsThreshold = 3,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                ItemTemplate = new DataTemplate(CreaTemplateData)
            };
            Grid.SetRow(elencoDate, 2);
            Grid.SetColumnSpan(elencoDate, 5);
            elencoDate.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, new Binding("AggiungiDataCommand"));
            elencoDate.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Elenco"));
            corpo.Children.Add(elencoDate);

            //// animazione di attesa
            Animation = new AnimationView
            {
                StyleId = "Animation",
                Style = (Style)Risorsa("Waiting"),
                RepeatMode = RepeatMode.Reverse
            };
            Grid.SetRowSpan(Animation, 3);
            Grid.SetColumnSpan(Animation, 5);
            Animation.SetBinding(AnimationView.IsVisibleProperty, new Binding("IsWaiting"));
            Animation.SetBinding(AnimationView.IsEnabledProperty, new Binding("IsWaiting"));
            corpo.Children.Add(Animation);

            radice.Children.Add(corpo);
            Content = radice;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ObneLin.Helpers.FirebaseAnalyticsHelper.CurrentScreen("PrenotaQuando4");
        }

        /// <summary>
        /// Returning true stops the platform's default back navigation. The cast throws unless the
        /// binding context is a PrenotaQuando4ViewModel.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((PrenotaQuando4ViewModel)this.BindingContext).BackCommand.Execute();
            return true;
        }
    }
#pragma warning restore CS0436 // Il tipo in conflitto viene ignorato
}
