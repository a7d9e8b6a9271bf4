/*
 * Builds the booking-time page in code and binds its countdown, step dots, station list,
 * availability chips, empty state, fallback button and waiting overlay to the autowired view
 * model.
 */
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.CustomControls;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.ViewModels;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        /// <summary>
        /// The waiting animation is added last and spans all four rows, so it draws over the rest
        /// of the page.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackgroundColor = (Color)Application.Current.Resources["Nero"];
            NotBooleanConverter notBoolConverter = new NotBooleanConverter();
            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            BoxView sfumatura = new BoxView();
            sfumatura.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");

            Grid rootGrid = new Grid();
            rootGrid.Children.Add(sfumatura);

            Grid globalGrid = new Grid
            {
                RowDefinitions
                        = new RowDefinitionCollection
                        {
                                new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) },
                                new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute)},
                                new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        }
            };

            /*
             * HEADER 
             */
            Grid header = new Grid 
            {
                ColumnDefinitions
                    = new ColumnDefinitionCollection
                    {
                            new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute)}
                    }
            };
            Grid.SetColumnSpan(header, 5);
            Label title = new Label()
            {
                Style = (Style)Application.Current.Resources["Titolo"]
            };
            title.SetBinding(Label.TextProperty, Translate("Quando"));
            Grid back = new Grid
            {
                Children =
                {
                    new SvgCachedImage
                    {
                        Style = (Style)Application.Current.Resources["Back"],
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg"),
                    }
                },
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            ViewTappedButtonBehavior backBehavior = new ViewTappedButtonBehavior()
            {
                AnimationType = AnimationType.Scale
            };
            backBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding(nameof(PrenotaQuandoViewModel.BackCommand)));
            back.Behaviors.Add(backBehavior);
            Grid.SetColumn(title, 1);

            StackLayout timer = new StackLayout()
            {
                WidthRequest = 45,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 15, 0),
                Padding = new Thickness(5, 5, 5, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            timer.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.TimerIsActive)));
            timer.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(PrenotaQuandoViewModel.TimerTextColor)));

            SvgCachedImage clockBlack = new SvgCachedImage()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 15,
                HeightRequest = 15,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.clockblack.svg")
            };
            clockBlack.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.IsVisibleClockBlack)));

            SvgCachedImage clock = new SvgCachedImage()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 15,
                HeightRequest = 15,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.clock.svg")
            };
            clock.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.IsVisibleClockBlack), converter: notBoolConverter));

            Label timeLabel = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"]
            };
            timeLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(PrenotaQuandoViewModel.ColoreTestoTimer)));
            timeLabel.SetBinding(Label.TextProperty, new Binding(nameof(PrenotaQuandoViewModel.Time), mode: BindingMode.TwoWay, stringFormat: "{0}\""));

            timer.Children.Add(clockBlack);
            timer.Children.Add(clock);
            timer.Children.Add(timeLabel);
            Grid.SetColumn(timer, 2);

            header.Children.Add(back);
            header.Children.Add(title);
            header.Children.Add(timer);
            globalGrid.Children.Add(header);

            /*
            * PROVIDE
            */

            StackLayout noTrattamentiTab = new StackLayout();

            noTrattamentiTab.SetValue(Grid.RowProperty, 1);
            noTrattamentiTab.SetValue(Grid.ColumnSpanProperty, 5);
            noTrattamentiTab.SetValue(VisualElement.HeightRequestProperty, 2.0);
            noTrattamentiTab.SetValue(View.MarginProperty, new Thickness(10, 30, 10, 0));
            noTrattamentiTab.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);

            noTrattamentiTab.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(PrenotaQuandoViewModel.ListaStepsDaVisualizzare)));
            noTrattamentiTab.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            BindableLayout.SetItemTemplate(noTrattamentiTab,
                new DataTemplate(() =>
                {
                    var item = new SvgCachedImage();
                    item.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    item.WidthRequest = 15;
                    item.HeightRequest = 15;
                    item.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.stepCircle.svg");
                    item.SetBinding(SvgCachedImage.SourceProperty, new Binding("Source"));
                    return item;
                }
                ));
            globalGrid.Children.Add(noTrattamentiTab);

            /*
             * PAGE
             */

            ScrollView scrollView = new ScrollView();
            scrollView.SetValue(Grid.RowProperty, 2);
            scrollView.SetValue(Grid.ColumnSpanProperty, 5);
            scrollView.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));

            StackLayout waitingStack = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 0),
            };

            /*
             * PRENOTA QUANDO
             */
            CollectionViewEx list = new CollectionViewEx()
            {
                
            };
            list.SetValue(VisualElement.HeightRequestProperty, 120.0);

            list.SetBinding(CollectionViewEx.ScrollToItemProperty, new Binding(nameof(PrenotaQuandoViewModel.PostazioneDaRendereVisibile)));
            list.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(PrenotaQuandoViewModel.PostazioniDaVisualizzare)));

            list.SetValue(StructuredItemsView.ItemsLayoutProperty,
                new GridItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                });
            list.SetValue(ItemsView.ItemTemplateProperty, CreatePostazioneTemplate());

            var chipGroup = new SfChipGroup()
            {
            };
            chipGroup.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.IsVisibleList)));
            chipGroup.Type = SfChipsType.Action;
            chipGroup.DisplayMemberPath = "Descrizione";
            chipGroup.ChipPadding = new Thickness(10, 20, 0, 0);
            chipGroup.SetBinding(SfChipGroup.CommandProperty, new Binding(nameof(PrenotaQuandoViewModel.ChipsCommand)));

            chipGroup.ChipTextColor = Color.White;
            chipGroup.ChipTextSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Medium"));
            chipGroup.ChipBackgroundColor = Color.Transparent;
            chipGroup.SetBinding(SfChipGroup.ItemsSourceProperty, new Binding(nameof(PrenotaQuandoViewModel.ListaDisponibili)));
            chipGroup.ChipLayout
                = new FlexLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    AlignContent = FlexAlignContent.Start,
                    AlignItems = FlexAlignItems.Start,
                    Direction = FlexDirection.Row,
                    JustifyContent = FlexJustify.Start,
                    Wrap = FlexWrap.Wrap
                };

            StackLayout progressStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0)
            };
            progressStack.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.IsEmptyList)));
            progressStack.Children.Add(
            new AnimationView
            {
                Style = (Style)Application.Current.Resources["Waiting"],
                Animation = "empty.json",
                IsEnabled = true
            });

            Label noDisponibilita = new Label()
            {
                Margin = new Thickness (0,10,0,0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Large")),
                TextColor = (Color)Application.Current.Resources["Giallo"]
            };
            noDisponibilita.SetBinding(Label.TextProperty, Translate("NessunaDisponibilita"));

            progressStack.Children.Add(noDisponibilita);

            waitingStack.Children.Add(list);
            waitingStack.Children.Add(chipGroup);
            waitingStack.Children.Add(progressStack);
            
            scrollView.Content = waitingStack;
            globalGrid.Children.Add(scrollView);

            /*
             * SE SI LIBERA
             */

            ViewTappedButtonBehavior seSiLiberaBehavior = new ViewTappedButtonBehavior()
            {
                AnimationType = AnimationType.Scale
            };
            seSiLiberaBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding(nameof(PrenotaQuandoViewModel.SeSiLiberaCommand)));

            Label seSiLiberaLabel = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                FontAttributes = (FontAttributes)(new FontAttributesConverter().ConvertFromInvariantString("Bold")),
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Medium")),
                TextColor = (Color)Application.Current.Resources["Giallo"],
                Behaviors = { seSiLiberaBehavior }
            };
            seSiLiberaLabel.SetBinding(Label.TextProperty, Translate("NonTroviLOra"));

            SfBorder border = new SfBorder
            {
                HeightRequest = 70,
                Margin = new Thickness(10, 20, 10, 25),
                BackgroundColor = Color.Transparent,
                BorderColor = (Color)Application.Current.Resources["Giallo"],
                BorderWidth = 0.5,
                Content = seSiLiberaLabel
            };
            border.SetValue(Grid.RowProperty, 3);
            border.SetValue(Grid.ColumnSpanProperty, 5);
            border.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.IsVisibleSeSiLibera)));
            globalGrid.Children.Add(border);

            /*
             * ANIMAZIONE DI ATTESA
             */

            AnimationView waitingAnimation = new AnimationView()
            {
                RepeatMode = RepeatMode.Reverse,
                Style = (Style)Application.Current.Resources["Waiting"]
            };
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PrenotaQuandoViewModel.IsWaiting)));
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(PrenotaQuandoViewModel.IsWaiting)));
            waitingAnimation.SetValue(Grid.RowSpanProperty, 4);
            waitingAnimation.SetValue(Grid.ColumnSpanProperty, 5);
            globalGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(globalGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// Wraps a key in the binding that TranslateExtension returns, so labels get their text
        /// from it.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return new TranslateExtension() { Text = key }.ProvideValue(null);
        }
    }
}
