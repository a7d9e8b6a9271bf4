/*
 * Builds the booking-confirmation page in code, binding each control by property name to
 * PrenotaConfermaViewModel; the bindings only take effect once that view model is the
 * BindingContext.
 */
using ObneLin.ViewModels;
using Prism.Common;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaConferma : ContentPage
    {
        private SfSwitch SwitchNotifica, SwitchCalendario, SwitchPrimaNotificaCalendario, SwitchSecondaNotificaCalendario;

        public PrenotaConferma()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order in which children are added to contenuto is their on-screen order, top to
        /// bottom.
        /// </summary>
        private void InitializeComponent()
        {
            // Timer
            var labelTimer = new Label { HorizontalOptions = LayoutOptions.Center };
            labelTimer.SetBinding(Label.TextColorProperty, nameof(PrenotaConfermaViewModel.TimerTextColor));
            labelTimer.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Time));

            var labelTimerNero = new Label { HorizontalOptions = LayoutOptions.Center };
            labelTimerNero.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleClockBlack));
            labelTimerNero.SetBinding(Label.TextColorProperty, nameof(PrenotaConfermaViewModel.ColoreTestoTimer));
            labelTimerNero.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Time));

            var orologio = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            orologio.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleClockBlack));
            orologio.Children.Add(labelTimerNero);

            var timer = new StackLayout();
            timer.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.TimerIsActive));
            timer.Children.Add(labelTimer);
            timer.Children.Add(orologio);

            // Steps
            var steps = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            steps.SetBinding(BindableLayout.ItemsSourceProperty, nameof(PrenotaConfermaViewModel.ListaStepsDaVisualizzare));
            BindableLayout.SetItemTemplate(steps, new DataTemplate(new StepTemplate { root = this, parentValues = new object[] { steps, this } }.LoadDataTemplate));

            // Riepilogo
            var immagine = new Image { Aspect = Aspect.AspectFill, HeightRequest = 150 };
            immagine.SetBinding(Image.SourceProperty, nameof(PrenotaConfermaViewModel.Immagine));

            var prestazione = new Label { FontAttributes = FontAttributes.Bold };
            prestazione.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.PrestazioneScelta));

            var postazione = new Label();
            postazione.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Postazione));
            var layoutPostazione = new StackLayout();
            layoutPostazione.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisiblePostazione));
            layoutPostazione.Children.Add(postazione);

            var data = new Label();
            data.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.DataVisualizzata));
            var dataCorpo = new Label();
            dataCorpo.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.DataVisualizzataCorpo));
            var ora = new Label();
            ora.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Ora));

            // Notifica
            SwitchNotifica = new SfSwitch();
            SwitchNotifica.SetBinding(SfSwitch.IsOnProperty, nameof(PrenotaConfermaViewModel.AttivaNotifica), BindingMode.TwoWay);
            var minutiNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiNotifica.SetBinding(Entry.TextProperty, nameof(PrenotaConfermaViewModel.NMinutiNotifica));
            var layoutNotifica = new StackLayout();
            layoutNotifica.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleNotifica));
            layoutNotifica.Children.Add(SwitchNotifica);
            layoutNotifica.Children.Add(minutiNotifica);

            // Calendario
            SwitchCalendario = new SfSwitch();
            SwitchCalendario.SetBinding(SfSwitch.IsOnProperty, nameof(PrenotaConfermaViewModel.AttivaCalendario), BindingMode.TwoWay);
            var nomeCalendario = new Label();
            nomeCalendario.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.NomeCalendarioScelto));
            var tapCalendario = new TapGestureRecognizer();
            tapCalendario.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PrenotaConfermaViewModel.CalendarioCommand));
            nomeCalendario.GestureRecognizers.Add(tapCalendario);

            SwitchPrimaNotificaCalendario = new SfSwitch();
            SwitchPrimaNotificaCalendario.SetBinding(SfSwitch.IsOnProperty, nameof(PrenotaConfermaViewModel.AttivaPrimaNotificaCalendario), BindingMode.TwoWay);
            var minutiPrimaNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiPrimaNotifica.SetBinding(Entry.TextProperty, nameof(PrenotaConfermaViewModel.NMinutiPrimaNotificaCalendario));

            SwitchSecondaNotificaCalendario = new SfSwitch();
            SwitchSecondaNotificaCalendario.SetBinding(SfSwitch.IsOnProperty, nameof(PrenotaConfermaViewModel.AttivaSecondaNotificaCalendario), BindingMode.TwoWay);
            var minutiSecondaNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiSecondaNotifica.SetBinding(Entry.TextProperty, nameof(PrenotaConfermaViewModel.NMinutiSecondaNotificaCalendario));

            var layoutCalendario = new StackLayout();
            layoutCalendario.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleCalendario));
            layoutCalendario.Children.Add(SwitchCalendario);
            layoutCalendario.Children.Add(nomeCalendario);
            layoutCalendario.Children.Add(SwitchPrimaNotificaCalendario);
            layoutCalendario.Children.Add(minutiPrimaNotifica);
            layoutCalendario.Children.Add(SwitchSecondaNotificaCalendario);
            layoutCalendario.Children.Add(minutiSecondaNotifica);

            // Note
            var note = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            note.SetBinding(Editor.TextProperty, nameof(PrenotaConfermaViewModel.Note));

            // Conferma
            var attesaConferma = new ActivityIndicator();
            attesaConferma.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PrenotaConfermaViewModel.IsWaiting));
            attesaConferma.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsWaiting));

            var bottoneConferma = new Button { Text = "Conferma" };
            bottoneConferma.SetBinding(Button.CommandProperty, nameof(PrenotaConfermaViewModel.ConfermaCommand));

            var layoutConferma = new StackLayout();
            layoutConferma.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleConferma));
            layoutConferma.Children.Add(attesaConferma);
            layoutConferma.Children.Add(bottoneConferma);

            var attesaConfermaEPaga = new ActivityIndicator();
            attesaConfermaEPaga.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PrenotaConfermaViewModel.IsWaiting));

            var layoutConfermaEPaga = new StackLayout();
            layoutConfermaEPaga.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleConfermaEPaga));
            layoutConfermaEPaga.Children.Add(attesaConfermaEPaga);
            var bottoneConfermaEPaga = new Button { Text = "Conferma e paga" };
            bottoneConfermaEPaga.SetBinding(Button.CommandProperty, nameof(PrenotaConfermaViewModel.ConfermaEPagaCommand));
            layoutConfermaEPaga.Children.Add(bottoneConfermaEPaga);

            // PayPal's page: the view model follows where it goes (ok.html paid, ko.html not).
            var pagamento = new WebView { HeightRequest = 400 };
            pagamento.SetBinding(WebView.SourceProperty, nameof(PrenotaConfermaViewModel.TestoHtmlWebViewSource));
            pagamento.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleWebView));
            pagamento.Navigating += (s, e) => (BindingContext as PrenotaConfermaViewModel)?.NavigatingCommand.Execute(e.Url);

            var contenuto = new StackLayout { Padding = new Thickness(20), Spacing = 10 };
            contenuto.Children.Add(timer);
            contenuto.Children.Add(steps);
            contenuto.Children.Add(immagine);
            contenuto.Children.Add(prestazione);
            contenuto.Children.Add(layoutPostazione);
            contenuto.Children.Add(data);
            contenuto.Children.Add(dataCorpo);
            contenuto.Children.Add(ora);
            contenuto.Children.Add(layoutNotifica);
            contenuto.Children.Add(layoutCalendario);
            contenuto.Children.Add(note);
            contenuto.Children.Add(layoutConferma);
            contenuto.Children.Add(layoutConfermaEPaga);
            contenuto.Children.Add(pagamento);

            Content = new ScrollView { Content = contenuto };
        }
    }
}
