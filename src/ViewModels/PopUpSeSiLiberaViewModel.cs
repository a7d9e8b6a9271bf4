/*
 * Registers a waiting-list request for times that are full. OnNavigatedTo takes the entries, the
 * service and the booking customer from the navigation parameters. Tapping an entry sends its
 * availability IDs to the server function RegistraSeSiLibera. An OK reply shows a confirmation and
 * goes back; any other reply warns that a connection is needed. IsWaiting drives the spinner and
 * also blocks a second tap while a request is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Lista d'attesa: il cliente sceglie l'orario occupato (o "Tutte") per cui vuole essere
    /// avvisato se si libera; la richiesta viene registrata sul server.
    /// </summary>
    public class PopUpSeSiLiberaViewModel : BindableBase, INavigationAware
    {
        #region -- Public Commands --
        public DelegateCommand NavigateBackCommand => new DelegateCommand(OnNavigateBackCommandExecuted);
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => new DelegateCommand<FasciaConNPostazioni>(Chips);
        #endregion

        #region -- Public Properties --
        ObservableCollection<FasciaConNPostazioni> _listaDaVisualizzare;
        /// <summary>
        /// Gli orari occupati più la voce "Tutte".
        /// </summary>
        public ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare
        {
            get => _listaDaVisualizzare;
            set => SetProperty(ref _listaDaVisualizzare, value);
        }

        bool _isWaiting;
        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }
        #endregion

        #region -- Private helpers --
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        /// <summary>
        /// Set only when the caller passes "Prestazione"; if it is absent, the request sends "0" as
        /// the service ID.
        /// </summary>
        private Prestazione _prestazione;
        /// <summary>
        /// Stays 0 when the parameter is missing.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        #endregion

        public PopUpSeSiLiberaViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Each value is read only when its key is present, so a missing key keeps the previous
            // value.
            if (parameters.ContainsKey("elenco"))
                ListaDaVisualizzare = parameters.GetValue<ObservableCollection<FasciaConNPostazioni>>("elenco");
            if (parameters.ContainsKey("Prestazione"))
                _prestazione = parameters.GetValue<Prestazione>("Prestazione");
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = parameters.GetValue<int>("ID_ClienteCheStaPrenotando");
        }

        /// <summary>
        /// Registra la richiesta per gli orari della voce scelta e torna alla pagina precedente.
        /// </summary>
        private async void Chips(FasciaConNPostazioni fascia)
        {
            // A tap while a request is under way is dropped, so the same entry cannot be
            // registered twice at once.
            if (fascia == null || IsWaiting)
                return;

            // An entry with no availability IDs has nothing to register, so the alert is shown
            // without calling the server.
            if (fascia.ID_Disponibilita == null || fascia.ID_Disponibilita.Count == 0)
            {
                await _dialogService.DisplayAlertAsync(AppResources.SeSiLibera2, AppResources.NessunaDisponibilita, "OK");
                return;
            }

            IsWaiting = true;
            // Example: IDs 12, 15 and 19 are sent as "12|15|19". A null reply, or one not starting
            // with "OK", counts as a failure.
            var risultato = await LeggiInformazioniMancanti.ChiamaFunzione("RegistraSeSiLibera", new Dictionary<string, string>
            {
                { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                { "id_prestazione", _prestazione?.ID.ToString() ?? "0" },
                { "id_disponibilita", string.Join("|", fascia.ID_Disponibilita) }
            });
            // Reset before either alert, so a retry is accepted once the dialog closes.
            IsWaiting = false;

            if (risultato != null && risultato.StartsWith("OK"))
            {
                // The entry's own description serves as the confirmation text.
                await _dialogService.DisplayAlertAsync(AppResources.SeSiLibera2, fascia.Descrizione, "OK");
                // Also reached by NavigateBackCommand; both paths just go back one page.
                OnNavigateBackCommandExecuted();
            }
            else
            {
                await _dialogService.DisplayAlertAsync(AppResources.Attenzione, AppResources.InternetNecessarioPerInformazioni, "OK");
            }
        }

        public async void OnNavigateBackCommandExecuted()
        {
            await _navigationService.GoBackAsync();
        }
    }
}
