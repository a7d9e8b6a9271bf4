/*
 * Builds the page's view tree in code and binds the header, steps, sort options, service list and
 * next button to the autowired view model by property name.
 */
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.Helpers;
using Lottie.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class Prenota : ContentPage
    {
        /// <summary>
        /// The waiting animation is added last and spans all five rows, so it draws on top of the
        /// other rows.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("DecimalToCurrency", new DecimalToCurrencyConverter());
            resources.Add("DecimalToIntPart", new DecimalToIntPartConverter());
            resources.Add("DecimalToDecimalPart", new DecimalToDecimalPartConverter());
            resources.Add("NotEmptyStringToBool", new NotEmptyStringToBoolConverter().ProvideValue(null));

            BackgroundColor = (Color)Application.Current.Resources["Nero"];
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid
            {
                RowSpacing = 0d,
                ColumnSpacing = 0d
            };

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            rootGrid.Children.Add(background);

            var mainGrid = new Grid
            {
                RowSpacing = 0d,
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100,Auto,Auto,*,Auto")
            };

            // Header
            var headerGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,*,50")
            };

            var backGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var backBehavior = new ViewTappedButtonBehavior();
            backBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            backBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            backGrid.Behaviors.Add(backBehavior);

            var backImage = new SvgCachedImage
            {
                Style = (Style)Application.Current.Resources["Back"]
            };
            backImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg"));
            backGrid.Children.Add(backImage);
            headerGrid.Children.Add(backGrid);

            var titleStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(titleStack, 1);
            var titleLabel = new Label
            {
                Style = (Style)Application.Current.Resources["Titolo"]
            };
            titleLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "CosaVuoiFare" }.ProvideValue(null));
            titleStack.Children.Add(titleLabel);
            headerGrid.Children.Add(titleStack);
            mainGrid.Children.Add(headerGrid);

            // Steps
            var stepsLayout = new StackLayout
            {
                HeightRequest = 2d,
                Margin = new Thickness(10d, 30d, 10d, 0d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(stepsLayout, 1);
            stepsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ListaStepsDaVisualizzare");
            BindableLayout.SetItemTemplate(stepsLayout, new DataTemplate(LoadStepTemplate));
            mainGrid.Children.Add(stepsLayout);

            // Sorting
            var ordinamentiScroll = new ScrollView
            {
                HeightRequest = 50d,
                Margin = new Thickness(20d, 30d, 20d, 0d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(ordinamentiScroll, 2);
            ordinamentiScroll.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleOrdinamento");

            var ordinamentiLayout = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal
            };
            ordinamentiLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ListaOrdinamenti");
            BindableLayout.SetItemTemplate(ordinamentiLayout, new DataTemplate(LoadOrdinamentoTemplate));
            ordinamentiScroll.Content = ordinamentiLayout;
            mainGrid.Children.Add(ordinamentiScroll);

            // Services
            var refreshView = new RefreshView
            {
                Margin = new Thickness(0d, 0d, 0d, 0d)
            };
            Grid.SetRow(refreshView, 3);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.RefreshColor = (Color)Application.Current.Resources["Giallo"];
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var prestazioniView = new CollectionView
            {
                Margin = new Thickness(15d, 30d, 15d, 0d),
                BackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            prestazioniView.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");

            var swipeBack = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            swipeBack.SetBinding(SwipeGestureRecognizer.CommandProperty, "BackCommand");
            prestazioniView.GestureRecognizers.Add(swipeBack);

            prestazioniView.ItemTemplate = new DataTemplate(LoadPrestazioneTemplate);
            refreshView.Content = prestazioniView;
            mainGrid.Children.Add(refreshView);

            // Next button
            var avantiBorder = new SfBorder
            {
                HeightRequest = 70d,
                Margin = new Thickness(20d, 20d, 20d, 15d),
                Padding = new Thickness(0d),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(avantiBorder, 4);
            avantiBorder.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleAvanti");
            avantiBorder.SetValue(SfBorder.BackgroundColorProperty, Color.Transparent);
            avantiBorder.BorderColor = (Color)Application.Current.Resources["Giallo"];
            avantiBorder.SetValue(SfBorder.BorderWidthProperty, 0.5);

            var avantiStack = new StackLayout
            {
                Spacing = 0d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var avantiBehavior = new ViewTappedButtonBehavior();
            avantiBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            avantiBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "AvantiCommand");
            avantiStack.Behaviors.Add(avantiBehavior);

            var avantiLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = 25d,
                TextColor = (Color)Application.Current.Resources["Giallo"]
            };
            avantiLabel.SetBinding(Label.TextProperty, "TestoAvanti");
            var avantiTrigger = new EventTrigger { Event = "Clicked" };
            avantiTrigger.Actions.Add(new ExpandButtonTriggerAction());
            avantiLabel.Triggers.Add(avantiTrigger);
            avantiStack.Children.Add(avantiLabel);

            var avantiDettaglioLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Application.Current.Resources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["GrigioChiarissimo"]
            };
            avantiDettaglioLabel.SetBinding(Label.TextProperty, "TestoAvantiDettaglio");
            var avantiDettaglioTrigger = new EventTrigger { Event = "Clicked" };
            avantiDettaglioTrigger.Actions.Add(new ExpandButtonTriggerAction());
            avantiDettaglioLabel.Triggers.Add(avantiDettaglioTrigger);
            avantiStack.Children.Add(avantiDettaglioLabel);

            avantiBorder.Content = avantiStack;
            mainGrid.Children.Add(avantiBorder);

            // Waiting animation
            var waitingAnimation = new AnimationView();
            Grid.SetRowSpan(waitingAnimation, 5);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waitingAnimation.Style = (Style)Application.Current.Resources["Waiting"];
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            mainGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(mainGrid);
            Content = rootGrid;
        }
    }
}
