/*
 * Builds the recipient form in code and binds each control by property name to the page's
 * BindingContext.
 */
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloDestinatario : ContentPage
    {
        public ProfiloDestinatario()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tapping the title runs BackCommand, the same command as the back button.
        /// </summary>
        private void InitializeComponent()
        {
            var backButton = new Button { Text = "<", HorizontalOptions = LayoutOptions.Start };
            backButton.SetBinding(Button.CommandProperty, nameof(ProfiloDestinatarioViewModel.BackCommand));

            var titleLabel = new Label
            {
                Text = "Destinatario",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            var titleTap = new TapGestureRecognizer();
            titleTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ProfiloDestinatarioViewModel.BackCommand));
            titleLabel.GestureRecognizers.Add(titleTap);

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { backButton, titleLabel }
            };

            var aboutButton = new Button { Text = "Info" };
            aboutButton.SetBinding(Button.CommandProperty, nameof(ProfiloDestinatarioViewModel.AboutCommand));

            var aboutArea = new StackLayout { Children = { aboutButton } };
            aboutArea.SetBinding(VisualElement.IsVisibleProperty, nameof(ProfiloDestinatarioViewModel.IsVisibleConferma), BindingMode.TwoWay);

            var confirmLabel = new Label { Text = "Dati salvati" };
            confirmLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ProfiloDestinatarioViewModel.IsVisibleConferma), BindingMode.TwoWay);

            var nameEntry = new Entry { Placeholder = "Nome" };
            nameEntry.SetBinding(Entry.TextProperty, nameof(ProfiloDestinatarioViewModel.Destinatario), BindingMode.TwoWay);

            var addressEntry = new Entry { Placeholder = "Indirizzo" };
            addressEntry.SetBinding(Entry.TextProperty, nameof(ProfiloDestinatarioViewModel.DestinatarioIndirizzo), BindingMode.TwoWay);

            var townEntry = new Entry { Placeholder = "Comune" };
            townEntry.SetBinding(Entry.TextProperty, nameof(ProfiloDestinatarioViewModel.DestinatarioComune), BindingMode.TwoWay);

            var postcodeEntry = new Entry { Placeholder = "CAP", Keyboard = Keyboard.Numeric };
            postcodeEntry.SetBinding(Entry.TextProperty, nameof(ProfiloDestinatarioViewModel.DestinatarioCAP), BindingMode.TwoWay);

            var provinceEntry = new Entry { Placeholder = "Provincia" };
            provinceEntry.SetBinding(Entry.TextProperty, nameof(ProfiloDestinatarioViewModel.DestinatarioProvincia), BindingMode.TwoWay);

            var paymentPicker = new Picker { Title = "Pagamento merce" };
            paymentPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ProfiloDestinatarioViewModel.ListaPagamentoMerce));

            var saveButton = new Button { Text = "Salva" };
            saveButton.SetBinding(Button.CommandProperty, nameof(ProfiloDestinatarioViewModel.SaveCommand));

            var waitingIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            waitingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ProfiloDestinatarioViewModel.IsWaiting), BindingMode.TwoWay);
            waitingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(ProfiloDestinatarioViewModel.IsWaiting), BindingMode.TwoWay);

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(16),
                    Spacing = 12,
                    Children =
                    {
                        header,
                        aboutArea,
                        confirmLabel,
                        nameEntry,
                        addressEntry,
                        townEntry,
                        postcodeEntry,
                        provinceEntry,
                        paymentPicker,
                        saveButton,
                        waitingIndicator
                    }
                }
            };
        }
    }
}
