/*
 * Builds the cart page in code, binding each control by property name to CarrelloViewModel. A
 * header row sits above the cart list, the totals and a confirm button. The empty-cart message
 * shares the list's row, and a busy indicator spans all four rows.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;

namespace ObneLin.Views
{
    public partial class Carrello : ContentPage
    {
        private ContentPage page;

        private void InitializeComponent()
        {
            page = this;

            var backButton = new ImageButton
            {
                Source = "backBlackIcon.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center
            };
            backButton.SetBinding(ImageButton.CommandProperty, nameof(CarrelloViewModel.BackCommand));

            var titleLabel = new Label
            {
                Text = "Carrello",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CarrelloViewModel.BackCommand));
            titleLabel.GestureRecognizers.Add(backTap);

            var barberLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            barberLabel.SetBinding(Label.TextProperty, nameof(CarrelloViewModel.NomeBarbiere));
            barberLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CarrelloViewModel.ApplicazionePersonalizzaIsTrue));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Spacing = 10,
                Children = { backButton, titleLabel, barberLabel }
            };

            var listView = new CollectionView
            {
                SelectionMode = SelectionMode.None
            };
            listView.SetBinding(ItemsView.ItemsSourceProperty, nameof(CarrelloViewModel.ListaDaVisualizzare));
            listView.Triggers.Add(HiddenWhenEmpty());
            listView.ItemTemplate = new DataTemplate(CreaRigaCarrello);

            var emptyLabel = new Label
            {
                Text = "Il carrello è vuoto",
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CarrelloViewModel.IsEmptyList));

            var itemsTotalLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            itemsTotalLabel.SetBinding(Label.TextProperty, nameof(CarrelloViewModel.TotaleArticoli), stringFormat: "{0:C}");

            var shippingLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            shippingLabel.SetBinding(Label.TextProperty, nameof(CarrelloViewModel.SpeseTrasporto), stringFormat: "{0:C}");

            var documentTotalLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            documentTotalLabel.SetBinding(Label.TextProperty, nameof(CarrelloViewModel.TotaleDocumento), stringFormat: "{0:C}");

            var totals = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Children =
                {
                    TotalRow("Totale articoli", itemsTotalLabel),
                    TotalRow("Spese di trasporto", shippingLabel),
                    TotalRow("Totale", documentTotalLabel)
                }
            };
            totals.Triggers.Add(HiddenWhenEmpty());

            var confirmButton = new Button
            {
                Text = "Conferma",
                Margin = new Thickness(10)
            };
            confirmButton.SetBinding(Button.CommandProperty, nameof(CarrelloViewModel.ConfermaCommand));
            confirmButton.Triggers.Add(HiddenWhenEmpty());

            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CarrelloViewModel.IsWaiting));
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(CarrelloViewModel.IsWaiting));

            var root = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            root.Children.Add(header, 0, 0);
            root.Children.Add(listView, 0, 1);
            root.Children.Add(emptyLabel, 0, 1);
            root.Children.Add(totals, 0, 2);
            root.Children.Add(confirmButton, 0, 3);
            root.Children.Add(activityIndicator, 0, 0);
            Grid.SetRowSpan(activityIndicator, 4);

            Content = root;
        }

        private static View TotalRow(string caption, Label valueLabel)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = caption },
                    valueLabel
                }
            };
        }

        /// <summary>
        /// Hides its element while IsEmptyList is true. Visibility reverts when that value becomes
        /// false, so the list, totals and confirm button swap with the empty message.
        /// </summary>
        private static DataTrigger HiddenWhenEmpty()
        {
            var trigger = new DataTrigger(typeof(VisualElement))
            {
                Binding = new Binding(nameof(CarrelloViewModel.IsEmptyList)),
                Value = true
            };
            trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            return trigger;
        }
    }
}
