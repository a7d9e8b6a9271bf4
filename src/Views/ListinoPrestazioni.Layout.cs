/*
 * Builds the page's view tree in code: a gradient backdrop, a header with a back button, an
 * ordering strip, and a pull-to-refresh service list bound to an auto-wired view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Dynamic;
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.Helpers;
using Prism.Mvvm;

namespace ObneLin.Views
{
    public partial class ListinoPrestazioni : ContentPage
    {
        private void InitializeComponent()
        {
            var appResources = Application.Current.Resources;

            Resources = new ResourceDictionary();
            Resources.Add("DecimalToCurrency", new DecimalToCurrencyConverter());
            Resources.Add("DecimalToIntPart", new DecimalToIntPartConverter());
            Resources.Add("DecimalToDecimalPart", new DecimalToDecimalPartConverter());
            Resources.Add("NotEmptyStringToBool", new NotEmptyStringToBoolConverter());

            BackgroundColor = (Color)appResources["Nero"];
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            NavigationPage.SetHasNavigationBar(this, false);

            var pageGrid = new Grid();

            var gradientBox = new BoxView();
            gradientBox.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            pageGrid.Children.Add(gradientBox);

            var contentGrid = new Grid();
            contentGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100, Auto, Auto, *"));

            var headerGrid = new Grid();
            headerGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50, *, 50"));

            var backButton = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var backBehavior = new ViewTappedButtonBehavior();
            backBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            backBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("BackCommand"));
            backButton.Behaviors.Add(backBehavior);

            var backIcon = new SvgCachedImage
            {
                Style = (Style)appResources["Back"]
            };
            backIcon.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg"));
            backButton.Children.Add(backIcon);
            headerGrid.Children.Add(backButton);

            var titleLabel = new Label
            {
                Style = (Style)appResources["Titolo"]
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Listino" }.ProvideValue(null));
            headerGrid.Children.Add(titleLabel);
            contentGrid.Children.Add(headerGrid);

            var barberLabel = new Label
            {
                Margin = new Thickness(0, -10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)appResources["HelveticaNeue"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)appResources["Giallo"]
            };
            Grid.SetRow(barberLabel, 1);
            barberLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ApplicazionePersonalizzaIsTrue", converter: new NotBooleanConverter()));
            barberLabel.SetBinding(Label.TextProperty, new Binding("NomeBarbiere"));
            contentGrid.Children.Add(barberLabel);

            var orderingsScroll = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(orderingsScroll, 2);

            var orderingsLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            orderingsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ListaOrdinamenti"));
            BindableLayout.SetItemTemplate(orderingsLayout, new DataTemplate(LoadOrdinamentoItem));
            orderingsScroll.Content = orderingsLayout;
            contentGrid.Children.Add(orderingsScroll);

            var refreshView = new RefreshView
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(1, 1, 1, 0)
            };
            Grid.SetRow(refreshView, 3);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
            refreshView.RefreshColor = (Color)appResources["Giallo"];
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));

            var servicesCollection = new CollectionView
            {
                Margin = new Thickness(20, 20, 0, 0),
                SelectionMode = SelectionMode.None
            };
            servicesCollection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ListaDaVisualizzare"));

            var swipeBack = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            swipeBack.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding("BackCommand"));
            servicesCollection.GestureRecognizers.Add(swipeBack);

            servicesCollection.ItemTemplate = new DataTemplate(LoadPrestazioneItem);
            refreshView.Content = servicesCollection;
            contentGrid.Children.Add(refreshView);

            pageGrid.Children.Add(contentGrid);
            Content = pageGrid;
        }
    }
}
