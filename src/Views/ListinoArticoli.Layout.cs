/*
 * Builds the article list page in code: a header with back and cart controls, a search row with an
 * on-sale toggle, a pull-to-refresh article list, an empty-list panel and a waiting animation, all
 * bound by property name to the auto-wired view model. Paired controls share one flag, one bound
 * directly and one through NotBooleanConverter, so only one of each pair shows.
 */
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.CustomControls;
using ObneLin.Helpers;
using Lottie.Forms;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoArticoli : ContentPage
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            resources.Add("DecimalToCurrency", new DecimalToCurrencyConverter());
            resources.Add("DecimalToIntPart", new DecimalToIntPartConverter());
            resources.Add("DecimalToDecimalPart", new DecimalToDecimalPartConverter());
            resources.Add("NotEmptyStringToBool", new NotEmptyStringToBoolConverter());
            Resources = resources;

            BackgroundColor = (Color)FindStaticResource("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid();
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");

            var backSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            backSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            contentGrid.GestureRecognizers.Add(backSwipe);

            // Header: back, title and cart
            var backImage = new SvgCachedImage { Style = (Style)FindStaticResource("Back") };
            backImage.Behaviors.Add(ScaleTapBehavior("BackCommand"));

            var titleLabel = new Label { Style = (Style)FindStaticResource("Titolo") };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Articoli" }.ProvideValue(null));

            var emptyCartImage = new SvgCachedImage
            {
                WidthRequest = 22,
                HeightRequest = 22,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgSource("resource://ObneLin.Resources.carrellovuoto.svg")
            };
            emptyCartImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleNRighe", converter: new NotBooleanConverter()));
            emptyCartImage.Behaviors.Add(ScaleTapBehavior("CarrelloCommand"));

            var emptyCartFrame = new Xamarin.Forms.PancakeView.PancakeView { Content = emptyCartImage };
            Grid.SetRow(emptyCartFrame, 1);
            Grid.SetRowSpan(emptyCartFrame, 2);

            var cartCountLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindStaticResource("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)FindStaticResource("Giallo")
            };
            cartCountLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleNRighe");
            cartCountLabel.SetBinding(Label.TextProperty, "NRigheCarrello");

            var fullCartImage = new SvgCachedImage
            {
                WidthRequest = 22,
                HeightRequest = 22,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Source = SvgSource("resource://ObneLin.Resources.carrellopieno.svg")
            };
            fullCartImage.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleNRighe");
            fullCartImage.Behaviors.Add(ScaleTapBehavior("CarrelloCommand"));

            var cartStack = new StackLayout { Children = { cartCountLabel, fullCartImage } };
            Grid.SetRow(cartStack, 1);
            Grid.SetRowSpan(cartStack, 2);

            var cartGrid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 20, 0, 20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            cartGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleCarrello");
            cartGrid.Behaviors.Add(ScaleTapBehavior("CarrelloCommand"));
            cartGrid.Children.Add(emptyCartFrame);
            cartGrid.Children.Add(cartStack);

            var cartContainer = new Grid { Children = { cartGrid } };
            Grid.SetColumn(cartContainer, 2);

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                },
                Children = { backImage, titleLabel, cartContainer }
            };

            // Search and on-sale toggle
            var searchBar = new SearchBarWithoutBorders { Style = (Style)FindStaticResource("BarraDiRicerca") };
            searchBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleSearchBarForiOS", converter: new NotBooleanConverter()));
            searchBar.SetBinding(SearchBar.TextProperty, "TestoRicerca");
            searchBar.Behaviors.Add(FilterBehavior());

            var iosSearchBar = new SearchBarWithoutBorders
            {
                Style = (Style)FindStaticResource("BarraDiRicerca"),
                BackgroundColor = Color.Transparent,
                PlaceholderColor = Color.FromRgb(155, 157, 157),
                TextColor = Color.FromRgb(154, 156, 156)
            };
            iosSearchBar.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleSearchBarForiOS");
            iosSearchBar.SetBinding(SearchBar.TextProperty, "TestoRicerca");
            iosSearchBar.Behaviors.Add(FilterBehavior());

            var onSaleOffImage = new SvgCachedImage
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgSource("resource://ObneLin.Resources.onsalewhite.svg")
            };
            Grid.SetColumn(onSaleOffImage, 1);
            onSaleOffImage.SetBinding(VisualElement.IsVisibleProperty, "OnSaleIsVisible");
            onSaleOffImage.Behaviors.Add(ScaleTapBehavior("OnSaleCommand"));

            var onSaleOnImage = new SvgCachedImage
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgSource("resource://ObneLin.Resources.onsaleyellow.svg")
            };
            Grid.SetColumn(onSaleOnImage, 1);
            onSaleOnImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("OnSaleIsVisible", converter: new NotBooleanConverter()));
            onSaleOnImage.Behaviors.Add(ScaleTapBehavior("OnSaleCommand"));

            var searchGrid = new Grid
            {
                ColumnSpacing = 10,
                Margin = new Thickness(20),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 40 }
                },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                Children = { searchBar, iosSearchBar, onSaleOffImage, onSaleOnImage }
            };
            Grid.SetRow(searchGrid, 2);

            // Article list
            var articoliView = new CollectionView
            {
                Margin = new Thickness(0),
                SelectionMode = SelectionMode.None
            };
            articoliView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmptyList", converter: new NotBooleanConverter()));
            articoliView.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");

            var refreshView = new RefreshView
            {
                Margin = new Thickness(25, 20, 20, 0),
                RefreshColor = (Color)FindStaticResource("Giallo"),
                Content = articoliView
            };
            Grid.SetRow(refreshView, 3);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var itemTemplateLoader = new ArticoloTemplate { root = this };
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, articoliView, refreshView, contentGrid, rootGrid, this };
            articoliView.ItemTemplate = itemTemplate;

            // Empty list
            var emptySwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            emptySwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "RefreshCommand");

            var emptyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindStaticResource("BodyFontFamily"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = (Color)FindStaticResource("Giallo"),
                Text = "Nessun Articolo"
            };

            var emptyAnimation = new AnimationView { Style = (Style)FindStaticResource("Waiting") };
            emptyAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsEmptyList");
            emptyAnimation.SetValue(AnimationView.AnimationProperty, "empty.json");
            emptyAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsEmptyList");

            var emptyStack = new StackLayout { Children = { emptyLabel, emptyAnimation } };
            Grid.SetRow(emptyStack, 3);
            emptyStack.SetBinding(VisualElement.IsVisibleProperty, "IsEmptyList");
            emptyStack.GestureRecognizers.Add(emptySwipe);

            // Loading
            var waitingAnimation = new AnimationView
            {
                Style = (Style)FindStaticResource("Waiting"),
                WidthRequest = 250,
                HeightRequest = 250,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(waitingAnimation, 2);
            Grid.SetRowSpan(waitingAnimation, 2);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");

            contentGrid.Children.Add(headerGrid);
            contentGrid.Children.Add(searchGrid);
            contentGrid.Children.Add(refreshView);
            contentGrid.Children.Add(emptyStack);
            contentGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(background);
            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Checks the page's own resources first, then falls back to the application dictionary.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static ImageSource SvgSource(string path)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
        }

        private static ViewTappedButtonBehavior ScaleTapBehavior(string commandPath)
        {
            var behavior = new ViewTappedButtonBehavior();
            behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, commandPath);
            return behavior;
        }

        private static EventToCommandBehavior FilterBehavior()
        {
            // On each TextChanged event, the new text is passed as the FiltroCommand parameter.
            var behavior = new EventToCommandBehavior { EventName = "TextChanged", EventArgsParameterPath = "NewTextValue" };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, "FiltroCommand");
            return behavior;
        }
    }
}
