/*
 * Builds the page's whole view tree in code, binding visibility, text, colors and commands to a
 * view model that Prism autowires.
 */
using FFImageLoading.Svg.Forms;
using ObneLin.Behaviors;
using ObneLin.Converters;
using ObneLin.Helpers;
using Lottie.Forms;
using Prism.Mvvm;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using IosPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace ObneLin.Views {

    public partial class PrenotaOra : ContentPage {

        /// <summary>
        /// StaticResource checks the page's resources before the application's. Views sharing grid
        /// rows 2 and 4 rely on their visibility bindings to show only one at a time.
        /// </summary>
        private void InitializeComponent() {
            object StaticResource(string key) {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            BindingBase Translate(string key) {
                return new TranslateExtension { Text = key }.ProvideValue(null);
            }

            var rootGrid = new Grid();
            var contentGrid = new Grid();
            var headerGrid = new Grid();

            BackgroundColor = (Color)StaticResource("Nero");
            SetValue(IosPage.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            NavigationPage.SetHasNavigationBar(this, false);

            var gradientBox = new BoxView();
            gradientBox.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            rootGrid.Children.Add(gradientBox);

            contentGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100, 80 ,*, Auto, Auto, Auto");

            Grid.SetColumnSpan(headerGrid, 5);
            headerGrid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,*,50");

            var backButton = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var backBehavior = new ViewTappedButtonBehavior();
            backBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, ObneLin.Behaviors.AnimationType.Scale);
            backBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("BackCommand"));
            backButton.Behaviors.Add(backBehavior);
            var backImage = new SvgCachedImage {
                Style = (Style)StaticResource("Back"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            backImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.back.svg"));
            backButton.Children.Add(backImage);
            headerGrid.Children.Add(backButton);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Style = (Style)StaticResource("Titolo");
            titleLabel.SetBinding(Label.TextProperty, Translate("ACheOra"));
            headerGrid.Children.Add(titleLabel);

            var connectionDot = new BoxView();
            Grid.SetColumn(connectionDot, 2);
            connectionDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleConnessioneSignalR", converter: new NotBooleanConverter()));
            connectionDot.WidthRequest = 4;
            connectionDot.HeightRequest = 4;
            connectionDot.Margin = new Thickness(0, 4, 2, 0);
            connectionDot.HorizontalOptions = LayoutOptions.End;
            connectionDot.VerticalOptions = LayoutOptions.Start;
            connectionDot.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ConnessioneSignalRColor"));
            connectionDot.CornerRadius = new CornerRadius(2);
            headerGrid.Children.Add(connectionDot);

            var connectionDotAlt = new BoxView();
            Grid.SetColumn(connectionDotAlt, 2);
            connectionDotAlt.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleConnessioneSignalR"));
            connectionDotAlt.WidthRequest = 4;
            connectionDotAlt.HeightRequest = 4;
            connectionDotAlt.Margin = new Thickness(0, 2, 2, 0);
            connectionDotAlt.HorizontalOptions = LayoutOptions.End;
            connectionDotAlt.VerticalOptions = LayoutOptions.Start;
            connectionDotAlt.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ConnessioneSignalRColor"));
            connectionDotAlt.CornerRadius = new CornerRadius(2);
            headerGrid.Children.Add(connectionDotAlt);

            var timerLayout = new StackLayout();
            Grid.SetColumn(timerLayout, 2);
            timerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("TimerIsActive"));
            timerLayout.WidthRequest = 45;
            timerLayout.HeightRequest = 40;
            timerLayout.Margin = new Thickness(0, 0, 15, 0);
            timerLayout.Padding = new Thickness(5);
            timerLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            timerLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
            timerLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TimerTextColor"));

            var clockBlackImage = new SvgCachedImage();
            clockBlackImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleClockBlack"));
            clockBlackImage.WidthRequest = 15;
            clockBlackImage.HeightRequest = 15;
            clockBlackImage.VerticalOptions = LayoutOptions.EndAndExpand;
            clockBlackImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.clockblack.svg"));
            timerLayout.Children.Add(clockBlackImage);

            var clockImage = new SvgCachedImage();
            clockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleClockBlack", converter: new NotBooleanConverter()));
            clockImage.WidthRequest = 15;
            clockImage.HeightRequest = 15;
            clockImage.VerticalOptions = LayoutOptions.EndAndExpand;
            clockImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ObneLin.Resources.clock.svg"));
            timerLayout.Children.Add(clockImage);

            var timerLabel = new Label();
            timerLabel.HorizontalTextAlignment = TextAlignment.Center;
            timerLabel.FontFamily = (string)StaticResource("HelveticaNeue");
            timerLabel.FontSize = Device.GetNamedSize(NamedSize.Small, timerLabel);
            timerLabel.SetBinding(Label.TextColorProperty, new Binding("ColoreTestoTimer"));
            timerLabel.SetBinding(Label.TextProperty, new Binding("Time", BindingMode.TwoWay, stringFormat: "{0}\""));
            timerLayout.Children.Add(timerLabel);
            headerGrid.Children.Add(timerLayout);
            contentGrid.Children.Add(headerGrid);

            var stepsLayout = new StackLayout();
            Grid.SetRow(stepsLayout, 1);
            Grid.SetColumnSpan(stepsLayout, 5);
            stepsLayout.HeightRequest = 2;
            stepsLayout.Margin = new Thickness(10, 30, 10, 0);
            stepsLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stepsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ListaStepsDaVisualizzare"));
            stepsLayout.Orientation = StackOrientation.Horizontal;
            var stepsDataTemplate = new DataTemplate();
            var stepsTemplate = new StepsItemTemplate();
            stepsTemplate.parentValues = new object[] { stepsDataTemplate, stepsLayout, contentGrid, rootGrid, this };
            stepsTemplate.root = this;
            ((IDataTemplate)stepsDataTemplate).LoadTemplate = stepsTemplate.LoadDataTemplate;
            BindableLayout.SetItemTemplate(stepsLayout, stepsDataTemplate);
            contentGrid.Children.Add(stepsLayout);

            var slotsScrollView = new ScrollView();
            Grid.SetRow(slotsScrollView, 2);
            Grid.SetColumnSpan(slotsScrollView, 5);
            slotsScrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleList"));
            slotsScrollView.Margin = new Thickness(20, 30, 20, 0);
            slotsScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            var slotsLayout = new StackLayout { Margin = new Thickness(0, 0, 0, 0) };

            var dayPartsScrollView = new ScrollView();
            dayPartsScrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleFasceGiorno"));
            dayPartsScrollView.HeightRequest = 50;
            dayPartsScrollView.Margin = new Thickness(0, 15, 0, 0);
            dayPartsScrollView.HorizontalOptions = LayoutOptions.CenterAndExpand;
            dayPartsScrollView.VerticalOptions = LayoutOptions.Start;
            dayPartsScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            dayPartsScrollView.Orientation = ScrollOrientation.Horizontal;
            dayPartsScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

            var dayPartsLayout = new StackLayout { Spacing = 0 };
            dayPartsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ListaFasceGiorno"));
            dayPartsLayout.Orientation = StackOrientation.Horizontal;
            var dayPartsDataTemplate = new DataTemplate();
            var dayPartsTemplate = new FasceGiornoItemTemplate();
            dayPartsTemplate.parentValues = new object[] { dayPartsDataTemplate, dayPartsLayout, dayPartsScrollView, slotsLayout, slotsScrollView, contentGrid, rootGrid, this };
            dayPartsTemplate.root = this;
            ((IDataTemplate)dayPartsDataTemplate).LoadTemplate = dayPartsTemplate.LoadDataTemplate;
            BindableLayout.SetItemTemplate(dayPartsLayout, dayPartsDataTemplate);
            dayPartsScrollView.Content = dayPartsLayout;
            slotsLayout.Children.Add(dayPartsScrollView);

            var chipGroup = new SfChipGroup();
            chipGroup.SetValue(SfChipGroup.ChipBackgroundColorProperty, Color.Transparent);
            chipGroup.SetValue(SfChipGroup.ChipPaddingProperty, new Thickness(5, 20, 0, 0));
            chipGroup.ChipTextColor = (Color)StaticResource("ColoreTesto");
            chipGroup.SetValue(SfChipGroup.ChipTextSizeProperty, Device.GetNamedSize(NamedSize.Medium, chipGroup));
            chipGroup.SetValue(SfChipGroup.DisplayMemberPathProperty, "Descrizione");
            chipGroup.SetValue(SfChipGroup.TypeProperty, SfChipsType.Action);
            chipGroup.SetBinding(SfChipGroup.CommandProperty, new Binding("ChipsCommand"));
            chipGroup.SetBinding(SfChipGroup.ItemsSourceProperty, new Binding("ListaDisponibili"));
            var chipLayout = new FlexLayout {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                AlignContent = FlexAlignContent.Start,
                AlignItems = FlexAlignItems.Start,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Start,
                Wrap = FlexWrap.Wrap
            };
            chipGroup.SetValue(SfChipGroup.ChipLayoutProperty, chipLayout);
            slotsLayout.Children.Add(chipGroup);
            slotsScrollView.Content = slotsLayout;
            contentGrid.Children.Add(slotsScrollView);

            var emptyScrollView = new ScrollView();
            Grid.SetRow(emptyScrollView, 2);
            Grid.SetColumnSpan(emptyScrollView, 5);
            emptyScrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmptyList"));
            emptyScrollView.Margin = new Thickness(20, 0, 20, 20);
            var emptyLayout = new StackLayout();

            var emptyAnimation = new AnimationView();
            emptyAnimation.Style = (Style)StaticResource("Waiting");
            emptyAnimation.SetValue(AnimationView.AnimationProperty, "empty.json");
            emptyAnimation.IsEnabled = true;
            emptyLayout.Children.Add(emptyAnimation);

            var emptyLabel = new Label();
            emptyLabel.Margin = new Thickness(0, 10, 0, 0);
            emptyLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            emptyLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            emptyLabel.HorizontalTextAlignment = TextAlignment.Center;
            emptyLabel.VerticalTextAlignment = TextAlignment.Center;
            emptyLabel.FontFamily = (string)StaticResource("HelveticaNeue");
            emptyLabel.FontSize = Device.GetNamedSize(NamedSize.Large, emptyLabel);
            emptyLabel.TextColor = (Color)StaticResource("Giallo");
            emptyLabel.SetBinding(Label.TextProperty, Translate("NessunaDisponibilita"));
            emptyLayout.Children.Add(emptyLabel);
            emptyScrollView.Content = emptyLayout;
            contentGrid.Children.Add(emptyScrollView);

            var otherDateBorder = new SfBorder();
            Grid.SetRow(otherDateBorder, 3);
            Grid.SetColumnSpan(otherDateBorder, 5);
            otherDateBorder.HeightRequest = 70;
            otherDateBorder.Margin = new Thickness(20, 0, 20, 0);
            otherDateBorder.SetValue(SfBorder.BackgroundColorProperty, Color.Transparent);
            otherDateBorder.BorderColor = (Color)StaticResource("Giallo");
            otherDateBorder.SetValue(SfBorder.BorderWidthProperty, 0.5);

            var otherDateLabel = new Label();
            otherDateLabel.HorizontalTextAlignment = TextAlignment.Center;
            otherDateLabel.VerticalTextAlignment = TextAlignment.Center;
            otherDateLabel.BackgroundColor = Color.Transparent;
            otherDateLabel.FontAttributes = FontAttributes.Bold;
            otherDateLabel.FontFamily = (string)StaticResource("HelveticaNeue");
            otherDateLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, otherDateLabel);
            otherDateLabel.TextColor = (Color)StaticResource("Giallo");
            otherDateLabel.SetBinding(Label.TextProperty, Translate("ScegliUnAltraData"));
            var otherDateBehavior = new ViewTappedButtonBehavior();
            otherDateBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, ObneLin.Behaviors.AnimationType.Scale);
            otherDateBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("BackCommand"));
            otherDateLabel.Behaviors.Add(otherDateBehavior);
            otherDateBorder.Content = otherDateLabel;
            contentGrid.Children.Add(otherDateBorder);

            var reloadBorder = new SfBorder();
            Grid.SetRow(reloadBorder, 4);
            Grid.SetColumnSpan(reloadBorder, 5);
            reloadBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleRileggi"));
            reloadBorder.HeightRequest = 70;
            reloadBorder.Margin = new Thickness(20, 10, 20, 0);
            reloadBorder.SetValue(SfBorder.BackgroundColorProperty, Color.Transparent);
            reloadBorder.BorderColor = (Color)StaticResource("Giallo");
            reloadBorder.SetValue(SfBorder.BorderWidthProperty, 0.5);

            var reloadLabel = new Label();
            reloadLabel.HorizontalTextAlignment = TextAlignment.Center;
            reloadLabel.VerticalTextAlignment = TextAlignment.Center;
            reloadLabel.BackgroundColor = Color.Transparent;
            reloadLabel.FontAttributes = FontAttributes.Bold;
            reloadLabel.FontFamily = (string)StaticResource("HelveticaNeue");
            reloadLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, reloadLabel);
            reloadLabel.TextColor = (Color)StaticResource("Giallo");
            reloadLabel.SetBinding(Label.TextProperty, Translate("RileggiOrariDisponibili"));
            var reloadBehavior = new ViewTappedButtonBehavior();
            reloadBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, ObneLin.Behaviors.AnimationType.Scale);
            reloadBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("RileggiCommand"));
            reloadLabel.Behaviors.Add(reloadBehavior);
            reloadBorder.Content = reloadLabel;
            contentGrid.Children.Add(reloadBorder);

            var notifyBorder = new SfBorder();
            Grid.SetRow(notifyBorder, 4);
            Grid.SetColumnSpan(notifyBorder, 5);
            notifyBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleSeSiLibera"));
            notifyBorder.HeightRequest = 70;
            notifyBorder.Margin = new Thickness(20, 10, 20, 20);
            notifyBorder.SetValue(SfBorder.BackgroundColorProperty, Color.Transparent);
            notifyBorder.BorderColor = (Color)StaticResource("Giallo");
            notifyBorder.SetValue(SfBorder.BorderWidthProperty, 0.5);

            var notifyLabel = new Label();
            notifyLabel.HorizontalTextAlignment = TextAlignment.Center;
            notifyLabel.VerticalTextAlignment = TextAlignment.Center;
            notifyLabel.BackgroundColor = Color.Transparent;
            notifyLabel.FontAttributes = FontAttributes.Bold;
            notifyLabel.FontFamily = (string)StaticResource("HelveticaNeue");
            notifyLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, notifyLabel);
            notifyLabel.TextColor = (Color)StaticResource("Giallo");
            notifyLabel.SetBinding(Label.TextProperty, Translate("NonTroviLOra"));
            var notifyBehavior = new ViewTappedButtonBehavior();
            notifyBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, ObneLin.Behaviors.AnimationType.Scale);
            notifyBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, new Binding("SeSiLiberaCommand"));
            notifyLabel.Behaviors.Add(notifyBehavior);
            notifyBorder.Content = notifyLabel;
            contentGrid.Children.Add(notifyBorder);

            var waitingAnimation = new AnimationView();
            Grid.SetRowSpan(waitingAnimation, 6);
            Grid.SetColumnSpan(waitingAnimation, 5);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWaiting"));
            waitingAnimation.Style = (Style)StaticResource("Waiting");
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWaiting"));
            waitingAnimation.SetValue(AnimationView.RepeatModeProperty, RepeatMode.Reverse);
            contentGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(contentGrid);
            Content = rootGrid;
        }
    }
}
