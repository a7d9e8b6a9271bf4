/*
 * Shows a list of calendars for the user to pick one, then navigates to a page named by the caller
 * and passes back the booking context it received. Initialize copies each key that is present in
 * the incoming parameters into a private field. SceltaEffettuata and OnNavigateBackCommandExecuted
 * build the same parameter set from those fields and both navigate to VaiA. They differ only in
 * the calendar value (the chosen calendar's Name, or an empty string on cancel) and in the
 * analytics event they log. Fields that were never supplied keep their defaults and are still
 * sent, so every key is forwarded except Postazione and Scheda, which are added only when
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObneLin.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Contiene i dati per gestire la selezione di una data da visualizzare.
    /// </summary>
    public class PopUpCalendariViewModel : BindableBase, IInitialize
    {

        #region -- Public Properties --

        List<Plugin.Calendars.Abstractions.Calendar> _listadavisualizzare;
        /// <summary>
        /// Bound to the view; filled from the "elenco" parameter in Initialize.
        /// </summary>
        public List<Plugin.Calendars.Abstractions.Calendar> ListaDaVisualizzare
        {
            get => _listadavisualizzare;
            set => SetProperty(ref _listadavisualizzare, value);
        }

        #endregion



        #region -- Public Commands --

        DelegateCommand<Plugin.Calendars.Abstractions.Calendar> _selItemCommand;
        /// <summary>
        /// Created on first access and then cached, so bindings share one instance.
        /// </summary>
        public DelegateCommand<Plugin.Calendars.Abstractions.Calendar> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Plugin.Calendars.Abstractions.Calendar>(SceltaEffettuata));

        /// <summary>
        /// Inizializza la property NavigateBackCommand.
        /// </summary>
        public DelegateCommand NavigateBackCommand => new DelegateCommand(OnNavigateBackCommandExecuted);

        #endregion

        #region -- Private helpers --

        private readonly INavigationService _navigationService;

        /// <summary>
        /// Destination page for both selection and cancel; it stays null if "VaiA" was not passed.
        /// </summary>
        string VaiA;

        string _Nome_ClienteCheStaPrenotando;
        string Giorno;
        Prestazione _prestazioneDaPrenotazione;
        int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Starts as an empty collection, so an empty collection rather than null is forwarded when
        /// "Prestazioni" was not supplied.
        /// </summary>
        ObservableCollection<Models.Prestazione> ElencoPrestazioni = new ObservableCollection<Models.Prestazione>();

        //EVOLUTIVA PACCHETTI
        int frequenza;
        /// <summary>
        /// These DateTime fields stay at default(DateTime) when their keys are absent, and they are
        /// still forwarded in that state.
        /// </summary>
        DateTime _data;
        DateTime _inizio;
        DateTime _fine;
        /// <summary>
        /// Stays null when "Fascia" is absent, and is still forwarded as null.
        /// </summary>
        FasciaConNPostazioni _fascia;
        DateTime _UltimaDataDisponibilita;
        /// <summary>
        /// Forwarded only when non-null.
        /// </summary>
        Postazione postazioneScelta;
        /// <summary>
        /// Forwarded only when non-null.
        /// </summary>
        PrenotazioneInChiaro _scheda;


        //EVOLUTIVA COQU
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Starts empty, so the next page receives an empty collection when "elencoPP" was not
        /// supplied.
        /// </summary>
        ObservableCollection<Models.Postazione> elencoPP = new ObservableCollection<Postazione>();

        #endregion



        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="PopUpCalendariViewModel"/>
        /// </summary>
        /// <param name="navigationService"></param>
        public PopUpCalendariViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Confrema la scelta effettuta e torna alla pagina di selezione data
        /// </summary>
        /// <param name="paramData"></param>
        public void SceltaEffettuata(Plugin.Calendars.Abstractions.Calendar paramData)
        {
            // The event is logged before the navigation parameters are built.
            Analytics.TrackEvent("PopUpCalendari | Chips");

            // Calendario carries the Name of the chosen calendar; every other entry is returned
            // unchanged from Initialize.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { "Calendario", paramData.Name },
                { "Prestazioni", ElencoPrestazioni },
                { "Data", _data },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Fascia", _fascia },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", _listaStepsDaVisualizzare },
                { "elencoPP", elencoPP },
                { "Giorno", Giorno },
                { "inizio", _inizio },
                { "fine", _fine },
                { "MaxData", _UltimaDataDisponibilita },
                {"Frequenza",frequenza }
            };
            // These keys are added only when set, so the next page can test whether they are
            // present with ContainsKey.
            if (postazioneScelta != null) { navigationParameters.Add("Postazione", postazioneScelta); }
            if (_scheda != null) { navigationParameters.Add("Scheda", _scheda); }
            // The navigation is not awaited, so the method returns as soon as navigation starts.
            _navigationService.NavigateAsync(VaiA, navigationParameters);
        }

        #region -- NavigationAware implementation --

        /// <summary>
        /// Esecuzione all'inizio della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Implementa l'interfaccia <see cref="IInitialize"/> iniziallizando la lista delle opzioni sulla base dei dati ricevuti.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void Initialize(INavigationParameters parameters)
        {
            
            // Each key is optional. The direct casts assume the exact types shown, and a value of
            // another type throws InvalidCastException.
            if (parameters.ContainsKey("elenco"))
            {
                // Stores the caller's list instance itself.
                ListaDaVisualizzare = (List<Plugin.Calendars.Abstractions.Calendar>)parameters["elenco"];
            }

            if (parameters.ContainsKey("VaiA"))
            {
                // The value is converted with ToString, so any object type is accepted as the page
                // name.
                VaiA = parameters["VaiA"].ToString();
            }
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
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                // An unboxing cast, so the stored value must be a boxed int.
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            if (parameters.ContainsKey("Data"))
            {
                _data = (DateTime)parameters["Data"];
            }
            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }
            if (parameters.ContainsKey("Giorno"))
            {
                Giorno = parameters["Giorno"].ToString();
            }
            if (parameters.ContainsKey("inizio"))
            {
                _inizio = (DateTime)parameters["inizio"];
            }
            if (parameters.ContainsKey("fine"))
            {
                _fine = (DateTime)parameters["fine"];
            }
            if (parameters.ContainsKey("MaxData"))
            {
                // The "MaxData" key is stored here and sent back under the same name.
                _UltimaDataDisponibilita = (DateTime)parameters["MaxData"];
            }
            if (parameters.ContainsKey("Scheda"))
            {
                _scheda = (PrenotazioneInChiaro)parameters["Scheda"];
            }
            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];
            }
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Torna alla pagina di selezione data senza alcuna scelta
        /// </summary>
        public void OnNavigateBackCommandExecuted()
        {
            // This event name differs from the selection event, so cancellations can be told apart
            // in analytics.
            Analytics.TrackEvent("PopUpCalendari | Annullata");

            // An empty Calendario tells the destination that no calendar was chosen; the rest of
            // the context is sent back unchanged.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { "Calendario", "" },
                { "Data", _data },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Fascia", _fascia },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", _listaStepsDaVisualizzare },
                { "elencoPP", elencoPP },
                { "Prestazioni", ElencoPrestazioni },
                { "Giorno", Giorno },
                { "inizio", _inizio },
                { "fine", _fine },
                { "MaxData", _UltimaDataDisponibilita },
                {"Frequenza",frequenza }
            };
            if (postazioneScelta != null) { navigationParameters.Add("Postazione", postazioneScelta); }
            if (_scheda != null) { navigationParameters.Add("Scheda", _scheda); }

            // Navigates to the same destination as a selection, not a simple back step.
            _navigationService.NavigateAsync(VaiA, navigationParameters);
        }
        #endregion
    }
}
