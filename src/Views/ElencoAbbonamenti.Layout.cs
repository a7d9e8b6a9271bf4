/*
 * Builds this page's layout in code: a styled backdrop under a three-row grid holding a header, a
 * search row and a refreshable list, all bound to view-model properties.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.CustomControls;
using ObneLin.Helpers;
using Lottie.Forms;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
namespace ObneLin.Views
{
    public partial class ElencoAbbonamenti : ContentPage
    {
        /// <summary>
        /// The two lock icons share one cell, and the list and empty label share row 2, each pair
        /// showing one at a time; the waiting animation is added last, so it covers all rows.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceDictionary resources = Application.Current.Resources;

            SetValue(VisualElement.BackgroundColorProperty, resources["Bianco"]);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new Grid();

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            root.Children.Add(background);

            var content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            var goToHome = new NavigateToExtension();
            goToHome.SetValue(NavigateToExtension.NameProperty, "MainPage");
            var swipeServices = new XamlServiceProvider();
            swipeServices.Add(typeof(IProvideValueTarget),
                new SimpleValueTargetProvider(new object[] { swipe, content, root, this }, SwipeGestureRecognizer.CommandProperty, new NameScope()));
            swipe.Command = ((IMarkupExtension<ICommand>)goToHome).ProvideValue(swipeServices);
            content.GestureRecognizers.Add(swipe);

            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            var backButton = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var backBehavior = new ViewTappedButtonBehavior();
            backBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            backBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            backButton.Behaviors.Add(backBehavior);

            var backIcon = new SvgCachedImage
            {
                Style = (Style)resources["Back"],
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg")
            };
            backButton.Children.Add(backIcon);
            header.Children.Add(backButton);

            var title = new Label { Style = (Style)resources["Titolo"] };
            Grid.SetColumn(title, 1);
            title.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Abbonamenti" }.ProvideValue(null));
            header.Children.Add(title);
            content.Children.Add(header);

            var searchRow = new Grid
            {
                Margin = new Thickness(20, 0, 20, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(searchRow, 1);

            var searchBar = new SearchBarWithoutBorders
            {
                Style = (Style)resources["BarraDiRicerca"],
                Margin = new Thickness(0, 0, 10, 0),
                BackgroundColor = Device.RuntimePlatform == Device.iOS ? Color.Transparent : Color.FromHex("#b4b7b7"),
                AutomationId = "SearchBar",
                PlaceholderColor = Color.FromHex("#9A9C9C"),
                TextColor = Device.RuntimePlatform == Device.iOS ? Color.FromHex("#9A9C9C") : Color.FromHex("#232b2b")
            };
            searchBar.SetBinding(SearchBar.PlaceholderProperty, new TranslateExtension { Text = "Cerca" }.ProvideValue(null));
            searchBar.SetBinding(SearchBar.TextProperty, "TestoRicerca");
            var filterBehavior = new EventToCommandBehavior();
            filterBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            filterBehavior.SetValue(EventToCommandBehavior.EventArgsParameterPathProperty, "NewTextValue");
            filterBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "FiltroCommand");
            searchBar.Behaviors.Add(filterBehavior);
            searchRow.Children.Add(searchBar);

            var lockedIcon = new SvgCachedImage
            {
                Style = (Style)resources["lock"],
                WidthRequest = 30,
                HeightRequest = 30
            };
            Grid.SetColumn(lockedIcon, 1);
            lockedIcon.SetBinding(VisualElement.IsVisibleProperty, "LockIsVisible");
            lockedIcon.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#7BAE79" });
            var lockedBehavior = new ViewTappedButtonBehavior();
            lockedBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            lockedBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "LockCommand");
            lockedIcon.Behaviors.Add(lockedBehavior);
            searchRow.Children.Add(lockedIcon);

            var unlockedIcon = new SvgCachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.lock.svg")
            };
            Grid.SetColumn(unlockedIcon, 1);
            unlockedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("LockIsVisible", converter: new NotBooleanConverter()));
            var unlockedBehavior = new ViewTappedButtonBehavior();
            unlockedBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            unlockedBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "LockCommand");
            unlockedIcon.Behaviors.Add(unlockedBehavior);
            searchRow.Children.Add(unlockedIcon);
            content.Children.Add(searchRow);

            var refresh = new RefreshView { Margin = new Thickness(20, 20, 0, 0) };
            Grid.SetRow(refresh, 2);
            refresh.SetBinding(VisualElement.IsVisibleProperty, new Binding("ListaIsEmpty", converter: new NotBooleanConverter()));
            refresh.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refresh.SetValue(RefreshView.RefreshColorProperty, resources["PrimaryColor"]);
            refresh.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var list = new CollectionView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            list.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");

            var listContainer = new Grid();
            listContainer.Children.Add(list);
            refresh.Content = listContainer;
            content.Children.Add(refresh);

            var emptyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(emptyLabel, 2);
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "ListaIsEmpty");
            emptyLabel.SetValue(Label.FontFamilyProperty, resources["HelveticaNeue"]);
            emptyLabel.SetValue(Label.TextColorProperty, resources["PrimaryColor"]);
            emptyLabel.SetBinding(Label.TextProperty, "TestoListaVuota");
            content.Children.Add(emptyLabel);

            var waiting = new AnimationView { Style = (Style)resources["Waiting"] };
            Grid.SetRowSpan(waiting, 3);
            waiting.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            waiting.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            content.Children.Add(waiting);

            root.Children.Add(content);
            Content = root;
        }
    }
}
