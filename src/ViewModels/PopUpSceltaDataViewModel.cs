/*
 * Drives a full-screen calendar for picking a booking date and passes the booking context on to
 * the next page. OnNavigatedTo stores the incoming context and the names of the forward page
 * (VaiA) and the back page (TornaA). ValueChanged handles a date change: it rejects dates that are
 * not later than the current moment with an alert, and otherwise records the date in the current
 * booking step, shows the loader and navigates to VaiA. The SceltaEffettuata flag stops repeated
 * handling while the alert is open or navigation is under way. The back command sends the same
 * parameters to TornaA. Show and Hide call the loader implementation resolved through
 * DependencyService.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObneLin.Helpers;
using ObneLin.Models;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Contiene i dati per gestire la selezione di una data con un calendario cartaceo fullscreen
    /// </summary>
    public class PopUpSceltaDataViewModel : BindableBase, INavigationAware, ILoaderInterface
    {
        #region -- Public Commands --
        /// <summary>
        /// Inizializza la property NavigateBackCommand.
        /// </summary>
        public DelegateCommand NavigateBackCommand => new DelegateCommand(OnNavigateBackCommandExecuted);

        /// <summary>
        /// Inizializza la property ValueChangedCommand.
        /// </summary>
        public DelegateCommand ValueChangedCommand => new DelegateCommand(ValueChanged);

        #endregion

        #region -- Public Properties --
        /// <summary>
        /// Bound to the calendar and set to the current moment in the constructor.
        /// </summary>
        DateTime _selectedDate;

        /// <summary>
        /// Rappresenta la property della data selezionata effettuata dall'utente.
        /// </summary>
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }

        /// <summary>
        /// This is the date actually sent on: it is copied from SelectedDate, or reset to the
        /// current moment when the date is rejected.
        /// </summary>
        DateTime _bookingDate;
        /// <summary>
        /// Rappresenta la property della data selezionata effettuata dall'utente.
        /// </summary>
        public DateTime BookingDate
        {
            get => _bookingDate;
            set => SetProperty(ref _bookingDate, value);
        }

        DateTime _minDate;
        /// <summary>
        /// Rappresenta la data minima selezionabile.
        /// </summary>
        public DateTime MinDate
        {
            get => _minDate;
            set => SetProperty(ref _minDate, value);
        }

        DateTime _maxDate;
        /// <summary>
        /// Rappresenta la data massima selezionabile.
        /// </summary>
        public DateTime MaxDate
        {
            get => _maxDate;
            set => SetProperty(ref _maxDate, value);
        }

        #endregion

        #region -- Private helpers --

        private readonly INavigationService _navigationService;
        private DelegateCommand<SfCalendar> _selItemCommand;
        private int _ID_ClienteCheStaPrenotando;
        string _Nome_ClienteCheStaPrenotando;

        /// <summary>
        /// Page names from the caller. A "/" is prepended when navigating, which in Prism makes the
        /// navigation absolute and resets the stack.
        /// </summary>
        string _tornaA;
        string _vaiA;
        /// <summary>
        /// Read from parameters and forwarded unchanged in both directions.
        /// </summary>
        Prestazione _prestazioneDaPrenotazione;
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Starts non-null, so "Periodica" is added to the outgoing parameters unless the caller
        /// passes a null "elencoPP".
        /// </summary>
        ObservableCollection<Models.Postazione> elencoPP = new ObservableCollection<Postazione>();
        ObservableCollection<Models.Prestazione> ElencoPrestazioni = new ObservableCollection<Models.Prestazione>();
        Postazione postazioneScelta;
        /// <summary>
        /// Guard flag that lets only one date change be processed at a time.
        /// </summary>
        private bool SceltaEffettuata;

        #endregion
        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="PopUpSceltaDataViewModel"/>
        /// </summary>
        /// <param name="navigationService"></param>
        public PopUpSceltaDataViewModel(INavigationService navigationService)
        {
            // Starting at the current moment means the calendar opens on today.
            SelectedDate = DateTime.Now;

            _navigationService = navigationService;
        }



        #region -- NavigationAware implementation --

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Hides the loader when this page is reached, in case it is still showing.
            Hide();

            // "Prestazione" is read with GetValue; the other keys are copied only when present.
            _prestazioneDaPrenotazione = parameters.GetValue<Prestazione>("Prestazione");

            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }
            _ID_ClienteCheStaPrenotando = parameters.GetValue<int>("ID_ClienteCheStaPrenotando");
            _Nome_ClienteCheStaPrenotando = parameters.GetValue<string>("Nome_ClienteCheStaPrenotando");
            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = ((ObservableCollection<Postazione>)parameters["elencoPP"]);
            }
            if (parameters.ContainsKey("step"))
            {
                _listaStepsDaVisualizzare = ((ObservableCollection<Step>)parameters["step"]);
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = ((ObservableCollection<Models.Prestazione>)parameters["Prestazioni"]);
            }
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }
            // The back command's destination; it is prefixed with "/" when used.
            if (parameters.ContainsKey("TornaA"))
            {
                _tornaA = parameters["TornaA"].ToString();
            }
            if (parameters.ContainsKey("VaiA"))
            {
                _vaiA = parameters["VaiA"].ToString();
            }


        }

        #endregion


        #region Calendario

        /// <summary>
        /// Metodo che si occupa di cambiarela dat in caso in cui l'utente ne abbia selezionata un'altra.
        /// </summary>
        async void ValueChanged()
        {
            // The flag is set before any await, so a second change event that arrives during the
            // alert or navigation does nothing.
            if (!SceltaEffettuata)
            {
                SceltaEffettuata = !SceltaEffettuata;
                BookingDate = SelectedDate;

                // The check compares against the current time. Example: at 10:00 on day D,
                // selecting D gives midnight, which is earlier and is rejected; D+1 is accepted.
                if (SelectedDate <= DateTime.Now)
                {
                    // BookingDate is reset and the flag is cleared, so the user can pick again
                    // after dismissing the alert.
                    BookingDate = DateTime.Now;
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Attenzione, Resources.AppResources.DeviSelezionareUnGiornoSuccessivoAQuelloCorrente, Resources.AppResources.AlertOK);
                    SceltaEffettuata = false;
                    return;

                }

                //EVOLUTIVA COQU
                if (App.OrdinePrenotazione != "COQU")
                {
                    // Writes the date as day/month into the current step (5 March becomes
                    // "05/03"), makes the step fully opaque, then advances the step counter shared
                    // through App.
                    _listaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = BookingDate.ToString("dd/MM");
                    _listaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
                    App.NStepPrenotazione++;
                }

                // Data carries BookingDate, which holds the accepted date at this point.
                NavigationParameters navigationParameters = new NavigationParameters
            {
                { "Prestazione", _prestazioneDaPrenotazione },
                { "Data", BookingDate },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", _listaStepsDaVisualizzare },
                { "Prestazioni", ElencoPrestazioni }
            };
                if (postazioneScelta != null) { navigationParameters.Add("Postazione", postazioneScelta); }
                // Adds "Periodica" as false whenever elencoPP is non-null; the elencoPP collection
                // itself is not forwarded.
                if (elencoPP != null) { navigationParameters.Add("Periodica", false); }

                // The loader is shown first, and navigation starts after a 200 ms pause.
                Show();

                await Task.Delay(TimeSpan.FromMilliseconds(200));

                // Awaited, so the method finishes only after the navigation completes.
                await _navigationService.NavigateAsync("/" + _vaiA, navigationParameters);
            }

        }



        #endregion

        #region Navigation

        /// <summary>
        /// Torna alla pagina precedente
        /// </summary>
        public async void OnNavigateBackCommandExecuted()
        {
            // Sends BookingDate as ValueChanged last set it, or default(DateTime) if ValueChanged
            // never ran.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { "Prestazione", _prestazioneDaPrenotazione },
                { "Data", BookingDate },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", _listaStepsDaVisualizzare },
                { "Prestazioni", ElencoPrestazioni }
            };
            if (postazioneScelta != null) { navigationParameters.Add("Postazione", postazioneScelta); }
            // Follows the same rule as the forward path: "Periodica" is added whenever elencoPP is
            // non-null.
            if (elencoPP != null) { navigationParameters.Add("Periodica", false); }

            Show();

            await Task.Delay(TimeSpan.FromMilliseconds(200));

            // This navigation is not awaited, so the method returns once navigation starts.
            _navigationService.NavigateAsync("/" + _tornaA, navigationParameters);
        }
        #endregion

        public void Show(string title = "un attimo...")
        {
            // Resolves the registered ILoaderInterface on each call and shows it with an empty
            // title; the title argument is not used.
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            // Resolves the registered loader again on each call and hides it.
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
