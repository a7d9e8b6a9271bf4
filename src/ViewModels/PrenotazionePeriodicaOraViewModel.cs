/*
 * Shows the start times for one weekday of a recurring booking and passes the chosen time on.
 * OnNavigatedTo reads the booking state, whether sent by the weekday screen or returned from
 * DateRange. It then marks the current step as active and rebuilds the times with CreaOrari. Chips
 * writes the chosen time on the current step, moves App.NStepPrenotazione forward and opens
 * DateRange with the full state. GoBack clears the step, moves the index back and returns the
 * state. The step list and App.NStepPrenotazione are shared across the booking screens, so each
 * move must leave the index on a valid entry.
 */
using ObneLin.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Recurring booking, the time: the opening spans of the chosen weekday cut in steps of
    /// NMinutiFasciaOraria. The chosen time goes on to DateRange with the whole booking state.
    /// </summary>
    public class PrenotazionePeriodicaOraViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        private DelegateCommand<FasciaConNPostazioni> _chipsCommand;
        /// <summary>
        /// Created once and cached on first read.
        /// </summary>
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _chipsCommand ?? (_chipsCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));

        private bool _iswaiting;
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        /// <summary>
        /// Starts empty so the view has a list before OnNavigatedTo fills it.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listaDaVisualizzare = new ObservableCollection<FasciaConNPostazioni>();
        public ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare
        {
            get => _listaDaVisualizzare;
            set => SetProperty(ref _listaDaVisualizzare, value);
        }

        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }

        /// <summary>
        /// Carried through unchanged: read from the parameters and passed on both forward and back.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        /// <summary>
        /// The station and the list of stations are optional; each is passed on only when set.
        /// </summary>
        ObservableCollection<Postazione> elencoPP;
        Postazione _postazione;
        string _Giorno;
        string _Nome_ClienteCheStaPrenotando;
        int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Slot length in minutes; CreaOrari treats 0 or less as 1.
        /// </summary>
        int _nMinutiFasciaOraria;
        int frequenza;
        /// <summary>
        /// Zero until OnNavigatedTo receives them; with all four at zero, CreaOrari produces an
        /// empty list.
        /// </summary>
        TimeSpan _MattinaInizio, _MattinaFine, _PomeriggioInizio, _PomeriggioFine;

        public PrenotazionePeriodicaOraViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        #region navigazione

        /// <summary>
        /// Resets this step and hands the booking state back to the weekday screen, which
        /// highlights its own step with the lowered App.NStepPrenotazione.
        /// </summary>
        public void GoBack()
        {
            // Needs the step list from an earlier OnNavigatedTo, with the index still pointing at
            // this screen's entry.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Xamarin.Forms.Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            // Lowered only after the clearing, so the entry cleared is this screen's own.
            App.NStepPrenotazione = App.NStepPrenotazione - 1;

            var navigationParams = new NavigationParameters();
            navigationParams.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            navigationParams.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            navigationParams.Add("Prestazioni", ElencoPrestazioni);
            navigationParams.Add("Periodica", true);
            navigationParams.Add("Frequenza", frequenza);
            navigationParams.Add("step", ListaStepsDaVisualizzare);
            // A null station or list is simply not added.
            if (_postazione != null)
                navigationParams.Add("Postazione", _postazione);
            if (elencoPP != null)
                navigationParams.Add("elencoPP", elencoPP);
            _navigationService.GoBackAsync(navigationParams);
        }

        /// <summary>
        /// The chosen time is written on this step before the index moves on; DateRange then
        /// writes the period on the following one.
        /// </summary>
        void Chips(FasciaConNPostazioni fascia)
        {
            Analytics.TrackEvent("PrenotazionePeriodicaOra | Chips");

            // The text is written and the opacity raised while the index still points at this
            // step.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = fascia.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            App.NStepPrenotazione = App.NStepPrenotazione + 1;

            var navigationParams = new NavigationParameters();
            navigationParams.Add("Azione", "PrenotazionePeriodica");
            navigationParams.Add("Prestazioni", ElencoPrestazioni);
            navigationParams.Add("Giorno", _Giorno);
            // The whole slot goes on, with its Inizio and Fine, not just its text.
            navigationParams.Add("Fascia", fascia);
            navigationParams.Add("Frequenza", frequenza);
            navigationParams.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            navigationParams.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            navigationParams.Add("step", ListaStepsDaVisualizzare);
            if (_postazione != null)
                navigationParams.Add("Postazione", _postazione);
            if (elencoPP != null)
                navigationParams.Add("elencoPP", elencoPP);
            _navigationService.NavigateAsync("DateRange", navigationParams);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Coming back from DateRange only some values return; the others stay as they were.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Prestazioni"))
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
            if (parameters.ContainsKey("Giorno"))
                _Giorno = parameters["Giorno"].ToString();
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"]?.ToString();
            // Only MattinaInizio is checked, so the other three bounds must be present whenever it
            // is.
            if (parameters.ContainsKey("MattinaInizio"))
            {
                _MattinaInizio = (TimeSpan)parameters["MattinaInizio"];
                _MattinaFine = (TimeSpan)parameters["MattinaFine"];
                _PomeriggioInizio = (TimeSpan)parameters["PomeriggioInizio"];
                _PomeriggioFine = (TimeSpan)parameters["PomeriggioFine"];
            }
            if (parameters.ContainsKey("NMinutiFasciaOraria"))
                _nMinutiFasciaOraria = (int)parameters["NMinutiFasciaOraria"];
            if (parameters.ContainsKey("Frequenza"))
                frequenza = (int)parameters["Frequenza"];
            if (parameters.ContainsKey("Postazione"))
                _postazione = (Postazione)parameters["Postazione"];
            if (parameters.ContainsKey("elencoPP"))
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            // The step list must arrive on the first visit, because the lines below index into it
            // unconditionally.
            if (parameters.ContainsKey("step"))
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];

            // Marks the current step with the app's PrimaryColor resource and clears any text left
            // on it, including the time Chips wrote before going forward.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;

            // The times are rebuilt from the spans on every arrival.
            CreaOrari();
        }

        #endregion

        /// <summary>
        /// Each span gives the times from its start, one slot apart, while a whole slot still fits
        /// before its end; a closed half (start not before end) gives none.
        /// </summary>
        void CreaOrari()
        {
            // Math.Max keeps the step at one minute or more, so a zero or negative length cannot
            // stall the loop.
            var passo = TimeSpan.FromMinutes(Math.Max(1, _nMinutiFasciaOraria));
            var orari = new ObservableCollection<FasciaConNPostazioni>();
            // Morning first, then afternoon. Example: 09:00–10:40 with 30-minute slots gives
            // 09:00, 09:30 and 10:00; 10:30 is left out because 10:30 plus 30 minutes passes
            // 10:40.
            foreach (var (inizio, fine) in new[] { (_MattinaInizio, _MattinaFine), (_PomeriggioInizio, _PomeriggioFine) })
                for (var t = inizio; t + passo <= fine; t += passo)
                    orari.Add(new FasciaConNPostazioni { Descrizione = t.ToString(@"hh\:mm"), Inizio = t, Fine = t + passo, Attiva = true });
            ListaDaVisualizzare = orari;
        }
    }
}
