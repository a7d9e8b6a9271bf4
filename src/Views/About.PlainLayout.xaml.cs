/*
 * Builds the about page in code, binding its controls to view-model members by name; the bindings
 * resolve only once a BindingContext is assigned, which this class never does.
 */
using ObneLin.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage {
        /// <summary>
        ///     Views.About
        /// </summary>
        public About() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The grid draws the activity indicator over the scroll view, so it covers the page
        /// content while IsWaiting is true.
        /// </summary>
        private void InitializeComponent() {
            var backButton = new Button { Text = "Indietro", HorizontalOptions = LayoutOptions.Start };
            backButton.SetBinding(Button.CommandProperty, nameof(AboutViewModel.BackCommand));

            var backSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            backSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, nameof(AboutViewModel.BackCommand));

            var tokenTap = new TapGestureRecognizer();
            tokenTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AboutViewModel.TokenCommand));

            var versionLabel = new Label { HorizontalOptions = LayoutOptions.Center };
            versionLabel.SetBinding(Label.TextProperty, nameof(AboutViewModel.Versione));
            versionLabel.GestureRecognizers.Add(tokenTap);

            var logOutButton = new Button { Text = "Logout" };
            logOutButton.SetBinding(Button.CommandProperty, nameof(AboutViewModel.LogOutCommand));

            var staffLayout = new StackLayout();
            BindableLayout.SetItemTemplate(staffLayout, new DataTemplate(() => {
                var label = new Label();
                label.SetBinding(Label.TextProperty, ".");
                return label;
            }));
            staffLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(AboutViewModel.PersoneInAzienda));

            var creditsLayout = new StackLayout();
            BindableLayout.SetItemTemplate(creditsLayout, new DataTemplate(() => {
                var label = new Label();
                label.SetBinding(Label.TextProperty, ".");
                return label;
            }));
            creditsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(AboutViewModel.CreditsToDisplay));

            var siteButton = new Button();
            siteButton.SetBinding(Button.CommandProperty, nameof(AboutViewModel.SitoCommand));
            siteButton.SetBinding(Button.TextProperty, nameof(AboutViewModel.NomeAppPerProfessionista));

            var facebookButton = new Button { Text = "Facebook" };
            facebookButton.SetBinding(Button.CommandProperty, nameof(AboutViewModel.FacebookCommand));

            var instagramButton = new Button { Text = "Instagram" };
            instagramButton.SetBinding(Button.CommandProperty, nameof(AboutViewModel.InstagramCommand));

            var socialLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { facebookButton, instagramButton }
            };

            var waitingIndicator = new ActivityIndicator {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            waitingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(AboutViewModel.IsWaiting));
            waitingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(AboutViewModel.IsWaiting));

            var scroll = new ScrollView {
                Content = new StackLayout {
                    Padding = new Thickness(16),
                    Children = {
                        backButton,
                        versionLabel,
                        staffLayout,
                        creditsLayout,
                        siteButton,
                        socialLayout,
                        logOutButton
                    }
                }
            };

            var root = new Grid { Children = { scroll, waitingIndicator } };
            root.GestureRecognizers.Add(backSwipe);

            this.Content = root;
        }
    }
}
