/*
 * Builds the confirmation page of a repeating booking in code, with Prism's autowiring supplying
 * the view model and each control bound to it by property name.
 */
using Xamarin.Forms;

namespace ObneLin.Views
{
    /// <summary>
    /// The page's layout, in its plainest form: the steps, the summary of the series, how many
    /// bookings it makes, the reminder and calendar choices, the note and the buttons, bound to
    /// PrenotazionePeriodicaConfermaViewModel.
    /// </summary>
    public partial class PrenotazionePeriodicaConferma
    {
        private void InitializeComponent()
        {
            Prism.Mvvm.ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var steps = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10, 10, 10, 0) };
            BindableLayout.SetItemTemplate(steps, new DataTemplate(() => new StepTemplate().LoadDataTemplate()));
            steps.SetBinding(BindableLayout.ItemsSourceProperty, "ListaStepsDaVisualizzare");

            var indietro = new Button { Text = "<" };
            indietro.SetBinding(Button.CommandProperty, "BackCommand");

            var layout = new StackLayout { Padding = new Thickness(15), Children = { indietro, steps } };
            foreach (var nome in new[] { "PrestazioneScelta", "GiornoLungo", "Ora", "PeriodoLungo", "NomeClientePerBarbiere" })
                layout.Children.Add(Etichetta(nome));
            var quante = Etichetta("NPrenotazioniDaCreare");
            quante.SetBinding(Label.TextProperty, new Binding("NPrenotazioniDaCreare", stringFormat: "N. {0}"));
            layout.Children.Add(quante);

            var notifica = new StackLayout { Orientation = StackOrientation.Horizontal };
            notifica.SetBinding(IsVisibleProperty, "IsVisibleNotifica");
            var attivaNotifica = new Switch();
            attivaNotifica.SetBinding(Switch.IsToggledProperty, "AttivaNotifica");
            var minutiNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiNotifica.SetBinding(Entry.TextProperty, "NMinutiNotifica");
            notifica.Children.Add(attivaNotifica);
            notifica.Children.Add(minutiNotifica);
            layout.Children.Add(notifica);

            var calendario = new StackLayout { Orientation = StackOrientation.Horizontal };
            calendario.SetBinding(IsVisibleProperty, "IsVisibleCalendario");
            var attivaCalendario = new Switch();
            attivaCalendario.SetBinding(Switch.IsToggledProperty, "AttivaCalendario");
            var nomeCalendario = new Button();
            nomeCalendario.SetBinding(Button.TextProperty, "NomeCalendarioScelto");
            nomeCalendario.SetBinding(Button.CommandProperty, "CalendarioCommand");
            calendario.Children.Add(attivaCalendario);
            calendario.Children.Add(nomeCalendario);
            layout.Children.Add(calendario);

            var note = new Editor { Placeholder = "Note" };
            note.SetBinding(Editor.TextProperty, "Note");
            layout.Children.Add(note);

            var conferma = new Button { Text = ObneLin.Resources.AppResources.ConfermaPrenotazione };
            conferma.SetBinding(Button.CommandProperty, "ConfermaCommand");
            conferma.SetBinding(IsVisibleProperty, "IsVisibleConferma");
            var annulla = new Button { Text = ObneLin.Resources.AppResources.Annulla };
            annulla.SetBinding(Button.CommandProperty, "AnnullaCommand");
            layout.Children.Add(conferma);
            layout.Children.Add(annulla);

            var attesa = new ActivityIndicator();
            attesa.SetBinding(ActivityIndicator.IsRunningProperty, "IsWaiting");
            attesa.SetBinding(IsVisibleProperty, "IsWaiting");
            layout.Children.Add(attesa);

            Content = new ScrollView { Content = layout };
        }

        /// <summary>
        /// Gives a label whose text is bound to the named property.
        /// </summary>
        static Label Etichetta(string proprieta)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, proprieta);
            return label;
        }
    }
}
