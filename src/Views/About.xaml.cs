/*
 * Builds the About page's visual tree in code: a styled background box under a three-row grid
 * holding the header, the bound people and credits lists, and a footer of website and social
 * links. Texts and commands bind by path to properties named after AboutViewModel members.
 */
using System;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObneLin.Behaviors;
using FFImageLoading.Svg.Forms;
using ObneLin.Helpers;
using FFImageLoading.Transformations;
using ObneLin.ViewModels;
namespace ObneLin.Views {
    public partial class About : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Children are layered in the order they are added, so the waiting animation, added last
        /// and spanning all three rows, covers the page whenever IsWaiting is true.
        /// </summary>
        private void InitializeComponent() {
            SetValue(VisualElement.BackgroundColorProperty, GetResource("Nero"));
            SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(NavigationPage.HasNavigationBarProperty, false);

            var rootGrid = new Grid();

            var background = new BoxView();
            background.SetDynamicResource(VisualElement.StyleProperty, "Sfumatura");
            rootGrid.Children.Add(background);

            var mainGrid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 100 },
                    new ColumnDefinition { Width = 50 }
                },
                RowDefinitions = {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 80 }
                }
            };
            var backSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            backSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, nameof(AboutViewModel.BackCommand));
            mainGrid.GestureRecognizers.Add(backSwipe);

            // Header: back button and title
            var headerGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };
            Grid.SetColumnSpan(headerGrid, 3);

            var backButton = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            backButton.Behaviors.Add(CreateTapBehavior(nameof(AboutViewModel.BackCommand)));
            var backIcon = new SvgCachedImage();
            backIcon.SetValue(VisualElement.StyleProperty, GetResource("Back"));
            backIcon.Source = SvgSource("resource://ObneLin.Resources.back.svg");
            backButton.Children.Add(backIcon);
            headerGrid.Children.Add(backButton);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetValue(VisualElement.StyleProperty, GetResource("Titolo"));
            titleLabel.SetBinding(Label.TextProperty, Translate("FattaDaNoi"));
            var tokenTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tokenTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AboutViewModel.TokenCommand));
            titleLabel.GestureRecognizers.Add(tokenTap);
            headerGrid.Children.Add(titleLabel);
            mainGrid.Children.Add(headerGrid);

            // Version
            var versionLabel = new Label {
                Margin = new Thickness(0, 10, 10, 10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumnSpan(versionLabel, 3);
            versionLabel.SetValue(Label.FontFamilyProperty, GetResource("HelveticaNeue"));
            versionLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            versionLabel.SetValue(Label.TextColorProperty, GetResource("Giallo"));
            versionLabel.SetBinding(Label.TextProperty, nameof(AboutViewModel.Versione));
            var logOutTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            logOutTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AboutViewModel.LogOutCommand));
            versionLabel.GestureRecognizers.Add(logOutTap);
            mainGrid.Children.Add(versionLabel);

            // Content: people and credits
            var contentGrid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) }
                }
            };
            Grid.SetRow(contentGrid, 1);
            Grid.SetColumnSpan(contentGrid, 3);

            var peopleView = new CollectionView {
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            peopleView.SetBinding(ItemsView.ItemsSourceProperty, nameof(AboutViewModel.PersoneInAzienda));
            var peopleLoader = new PersonaTemplateLoader { root = this };
            var peopleTemplate = new DataTemplate(peopleLoader.LoadDataTemplate);
            peopleLoader.parentValues = new object[] { peopleTemplate, peopleView, contentGrid, mainGrid, rootGrid, this };
            peopleView.ItemTemplate = peopleTemplate;
            contentGrid.Children.Add(peopleView);

            var creditsPanel = new StackLayout {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(creditsPanel, 1);

            var creditsTitle = new Label {
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            creditsTitle.SetValue(Label.FontFamilyProperty, GetResource("HelveticaNeue"));
            creditsTitle.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            creditsTitle.SetValue(Label.TextColorProperty, GetResource("Giallo"));
            creditsTitle.SetBinding(Label.TextProperty, Translate("Ringraziamenti"));
            creditsPanel.Children.Add(creditsTitle);

            var creditsView = new CollectionView {
                WidthRequest = 200d,
                BackgroundColor = Color.Transparent,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            creditsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(AboutViewModel.CreditsToDisplay));
            var creditsLoader = new CreditsTemplateLoader { root = this };
            var creditsTemplate = new DataTemplate(creditsLoader.LoadDataTemplate);
            creditsLoader.parentValues = new object[] { creditsTemplate, creditsView, creditsPanel, contentGrid, mainGrid, rootGrid, this };
            creditsView.ItemTemplate = creditsTemplate;
            creditsPanel.Children.Add(creditsView);
            contentGrid.Children.Add(creditsPanel);
            mainGrid.Children.Add(contentGrid);

            // Footer: app name, website and social links
            var footerGrid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(15, 0, 15, 0)
            };
            Grid.SetRow(footerGrid, 2);
            Grid.SetColumnSpan(footerGrid, 3);

            var footerPanel = new StackLayout {
                Spacing = 15d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var websiteButton = new StackLayout {
                Spacing = 0d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            websiteButton.Behaviors.Add(CreateTapBehavior(nameof(AboutViewModel.SitoCommand)));

            var appNameLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End
            };
            appNameLabel.SetValue(Label.FontFamilyProperty, GetResource("TitleFontFamily"));
            appNameLabel.FontSize = 40d;
            appNameLabel.SetValue(Label.TextColorProperty, GetResource("Nero"));
            appNameLabel.SetBinding(Label.TextProperty, nameof(AboutViewModel.NomeAppPerProfessionista));
            websiteButton.Children.Add(appNameLabel);

            var sloganLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };
            sloganLabel.SetValue(Label.FontFamilyProperty, GetResource("TitleFontFamily"));
            sloganLabel.FontSize = 20d;
            sloganLabel.SetValue(Label.TextColorProperty, GetResource("Nero"));
            sloganLabel.SetBinding(Label.TextProperty, Translate("GestisciPianificaCresci"));
            websiteButton.Children.Add(sloganLabel);
            footerPanel.Children.Add(websiteButton);

            var facebookIcon = CreateSocialIcon("resource://ObneLin.Resources.facebookwhite.svg", nameof(AboutViewModel.FacebookCommand));
            footerPanel.Children.Add(facebookIcon);

            var instagramIcon = CreateSocialIcon("resource://ObneLin.Resources.instagramwhite.svg", nameof(AboutViewModel.InstagramCommand));
            footerPanel.Children.Add(instagramIcon);

            footerGrid.Children.Add(footerPanel);
            mainGrid.Children.Add(footerGrid);

            // Waiting animation
            var waitingAnimation = new AnimationView();
            Grid.SetRowSpan(waitingAnimation, 3);
            waitingAnimation.SetBinding(VisualElement.IsVisibleProperty, nameof(AboutViewModel.IsWaiting));
            waitingAnimation.SetValue(VisualElement.StyleProperty, GetResource("Waiting"));
            waitingAnimation.SetBinding(VisualElement.IsEnabledProperty, nameof(AboutViewModel.IsWaiting));
            mainGrid.Children.Add(waitingAnimation);

            rootGrid.Children.Add(mainGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// The page's own resources are checked before the application-wide dictionary.
        /// </summary>
        private object GetResource(string key) {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static BindingBase Translate(string key) {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static ImageSource SvgSource(string path) {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
        }

        private static ViewTappedButtonBehavior CreateTapBehavior(string commandPath) {
            var behavior = new ViewTappedButtonBehavior();
            // Taps play a scale animation and run the command bound by path.
            behavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            behavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, commandPath);
            return behavior;
        }

        private static SvgCachedImage CreateSocialIcon(string path, string commandPath) {
            var icon = new SvgCachedImage {
                WidthRequest = 40d,
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgSource(path)
            };
            // The icon is tinted solid black, whatever colours the SVG file holds.
            icon.Transformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#000000" });
            icon.Behaviors.Add(CreateTapBehavior(commandPath));
            return icon;
        }
    }
}
