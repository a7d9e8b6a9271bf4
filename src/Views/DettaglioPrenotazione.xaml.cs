/*
 * Builds a booking-detail page in code, binding each control by member name to the page's binding
 * context, which supplies all its values and commands.
 */
using System.Windows.Input;
using ObneLin.Resources;
using ObneLin.ViewModels;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class DettaglioPrenotazione : ContentPage
    {
        private SfSwitch SwitchNotifica, SwitchCalendario, SwitchPrimaNotificaCalendario, SwitchSecondaNotificaCalendario;

        public DettaglioPrenotazione()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Later Grid children draw on top, so the busy indicator overlays the form.
        /// </summary>
        private void InitializeComponent()
        {
            var indietro = new ImageButton
            {
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            indietro.SetBinding(ImageButton.CommandProperty, nameof(DettaglioPrenotazioneViewModel.BackCommand));

            var intestazione = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { indietro }
            };
            var tapIndietro = new TapGestureRecognizer();
            tapIndietro.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DettaglioPrenotazioneViewModel.BackCommand));
            intestazione.GestureRecognizers.Add(tapIndietro);

            SwitchNotifica = new SfSwitch();
            SwitchNotifica.SetBinding(SfSwitch.IsOnProperty, nameof(DettaglioPrenotazioneViewModel.AttivaNotifica), BindingMode.TwoWay);

            var minutiNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiNotifica.SetBinding(Entry.TextProperty, nameof(DettaglioPrenotazioneViewModel.NMinutiNotifica), BindingMode.TwoWay);

            var sezioneNotifica = new StackLayout
            {
                Children = { SwitchNotifica, minutiNotifica }
            };
            sezioneNotifica.SetBinding(IsVisibleProperty, nameof(DettaglioPrenotazioneViewModel.IsVisibleNotifica));

            SwitchCalendario = new SfSwitch();
            SwitchCalendario.SetBinding(SfSwitch.IsOnProperty, nameof(DettaglioPrenotazioneViewModel.AttivaCalendario), BindingMode.TwoWay);

            var nomeCalendario = new Label();
            nomeCalendario.SetBinding(Label.TextProperty, nameof(DettaglioPrenotazioneViewModel.NomeCalendarioScelto));
            var tapCalendario = new TapGestureRecognizer();
            tapCalendario.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DettaglioPrenotazioneViewModel.CalendarioCommand));
            nomeCalendario.GestureRecognizers.Add(tapCalendario);

            SwitchPrimaNotificaCalendario = new SfSwitch();
            SwitchPrimaNotificaCalendario.SetBinding(SfSwitch.IsOnProperty, nameof(DettaglioPrenotazioneViewModel.AttivaPrimaNotificaCalendario), BindingMode.TwoWay);

            var minutiPrimaNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiPrimaNotifica.SetBinding(Entry.TextProperty, nameof(DettaglioPrenotazioneViewModel.NMinutiPrimaNotificaCalendario), BindingMode.TwoWay);

            SwitchSecondaNotificaCalendario = new SfSwitch();
            SwitchSecondaNotificaCalendario.SetBinding(SfSwitch.IsOnProperty, nameof(DettaglioPrenotazioneViewModel.AttivaSecondaNotificaCalendario), BindingMode.TwoWay);

            var minutiSecondaNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiSecondaNotifica.SetBinding(Entry.TextProperty, nameof(DettaglioPrenotazioneViewModel.NMinutiSecondaNotificaCalendario), BindingMode.TwoWay);

            var sezioneCalendario = new StackLayout
            {
                Children =
                {
                    SwitchCalendario,
                    nomeCalendario,
                    SwitchPrimaNotificaCalendario,
                    minutiPrimaNotifica,
                    SwitchSecondaNotificaCalendario,
                    minutiSecondaNotifica
                }
            };
            sezioneCalendario.SetBinding(IsVisibleProperty, nameof(DettaglioPrenotazioneViewModel.IsVisibleCalendario));

            var note = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            note.SetBinding(Editor.TextProperty, nameof(DettaglioPrenotazioneViewModel.Note), BindingMode.TwoWay);

            var conferma = new Button { Text = "Conferma" };
            conferma.SetBinding(Button.CommandProperty, nameof(DettaglioPrenotazioneViewModel.ConfermaCommand));

            var annulla = new Button { Text = "Annulla" };
            annulla.SetBinding(Button.CommandProperty, nameof(DettaglioPrenotazioneViewModel.AnnullaCommand));

            var attesa = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            attesa.SetBinding(ActivityIndicator.IsRunningProperty, nameof(DettaglioPrenotazioneViewModel.IsWaiting));
            attesa.SetBinding(IsVisibleProperty, nameof(DettaglioPrenotazioneViewModel.IsWaiting));

            var contenuto = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(16),
                    Children =
                    {
                        intestazione,
                        sezioneNotifica,
                        sezioneCalendario,
                        note,
                        conferma,
                        annulla
                    }
                }
            };

            Content = new Grid
            {
                Children = { contenuto, attesa }
            };
        }
    }
}
