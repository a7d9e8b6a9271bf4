/*
 * Collects the delivery recipient and the payment or delivery choice for the order held in
 * App.nuovoOrdine. InitializeAsync asks the server which of the two options the salon allows, adds
 * them in a fixed order and highlights the first. Tapping an option moves the single highlight to
 * it. DoSave builds the billing record from the logged-in customer, the recipient fields and the
 * choice, then opens FineOrdine. _pagamentoMerceSelezionato links selection and saving; it stays
 * null when neither option is offered.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The order step after the cart: who receives the goods (left empty when it is the customer
    /// who orders) and how, among the salon's options; Salva completes App.nuovoOrdine and goes on
    /// to "FineOrdine", which sends it.
    /// </summary>
    public class ProfiloDestinatarioViewModel : BindableBase, IInitializeAsync
    {
        #region Variabili

        private INavigationService _navigationService;

        private bool _iswaiting;
        private bool _isVisibleConferma;

        private string _destinatario;
        private string _destinatarioIndirizzo;
        private string _destinatarioComune;
        private string _destinatarioCAP;
        private string _destinatarioProvincia;

        /// <summary>
        /// The highlighted option, or null before any is chosen; DoSave compares its Descrizione
        /// with the electronic-payment text.
        /// </summary>
        private Ordinamento _pagamentoMerceSelezionato;
        private ObservableCollection<Ordinamento> _listaPagamentoMerce;
        /// <summary>
        /// Built once and cached on first read.
        /// </summary>
        private DelegateCommand<Ordinamento> _selPagamentoMerceCommand;

        #endregion

        #region Comandi

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand AboutCommand => new DelegateCommand(DoAbout);

        public DelegateCommand SaveCommand => new DelegateCommand(DoSave);

        public DelegateCommand<Ordinamento> SelectPagamentoMerceCommand =>
            _selPagamentoMerceCommand ?? (_selPagamentoMerceCommand = new DelegateCommand<Ordinamento>(SceltaPagamentoMerceSelezionato));

        #endregion

        #region Proprietà

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        /// <summary>
        /// Shows the hint on empty fields in place of the info icon.
        /// </summary>
        public bool IsVisibleConferma { get => _isVisibleConferma; set => SetProperty(ref _isVisibleConferma, value); }

        public string Destinatario { get => _destinatario; set => SetProperty(ref _destinatario, value); }

        public string DestinatarioIndirizzo { get => _destinatarioIndirizzo; set => SetProperty(ref _destinatarioIndirizzo, value); }

        public string DestinatarioComune { get => _destinatarioComune; set => SetProperty(ref _destinatarioComune, value); }

        public string DestinatarioCAP { get => _destinatarioCAP; set => SetProperty(ref _destinatarioCAP, value); }

        public string DestinatarioProvincia { get => _destinatarioProvincia; set => SetProperty(ref _destinatarioProvincia, value); }

        public ObservableCollection<Ordinamento> ListaPagamentoMerce
        {
            get => _listaPagamentoMerce;
            set => SetProperty(ref _listaPagamentoMerce, value);
        }

        #endregion

        public ProfiloDestinatarioViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Created here so that InitializeAsync adds to the same bound collection instead of
            // replacing it.
            ListaPagamentoMerce = new ObservableCollection<Ordinamento>();
        }

        #region Funzioni

        /// <summary>
        /// Offers the salon's options as ArticoloSuggerito does: electronic payment (the goods are
        /// sent) and collection in the salon; the first one offered starts selected.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            IsWaiting = true;

            // Electronic payment is added first when offered, so it becomes the default selection.
            if (await LeggiInformazioniMancanti.LeggiPayPalBarbiere(App.ID_Barbiere))
                ListaPagamentoMerce.Add(NuovaScelta(AppResources.PagamentoElettronico));

            if (await LeggiInformazioniMancanti.LeggiRitiroInNegozioBarbiere(App.ID_Barbiere))
                ListaPagamentoMerce.Add(NuovaScelta(AppResources.RitiroInNegozio));

            // With neither option offered, nothing is selected. DoSave then sets RitiroInNegozio
            // to true, because a null description differs from the electronic one.
            if (ListaPagamentoMerce.Count > 0)
                SceltaPagamentoMerceSelezionato(ListaPagamentoMerce[0]);

            IsWaiting = false;
        }

        /// <summary>
        /// New options start unhighlighted: transparent marker, white text and half opacity.
        /// </summary>
        private static Ordinamento NuovaScelta(string descrizione)
        {
            return new Ordinamento
            {
                Descrizione = descrizione,
                ColoreSfera = Color.Transparent,
                ColorePeriodo = Color.White,
                IsActive = false,
                Opacity = 0.5f
            };
        }

        /// <summary>
        /// Turns off the highlight on the current choice and highlights the new one.
        /// </summary>
        private void SceltaPagamentoMerceSelezionato(Ordinamento paramData)
        {
            // The previous choice is reset before the new one is set, so only one option is
            // highlighted. Choosing the already selected option resets it and highlights it again.
            if (_pagamentoMerceSelezionato != null)
            {
                _pagamentoMerceSelezionato.ColorePeriodo = Color.White;
                _pagamentoMerceSelezionato.ColoreSfera = Color.Transparent;
                _pagamentoMerceSelezionato.IsActive = false;
            }

            _pagamentoMerceSelezionato = paramData;
            // Marker and text both take the ColoreVM application resource.
            paramData.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;
        }

        public void DoAbout()
        {
            // This only turns the hint on; nothing in this class turns it off again.
            IsVisibleConferma = true;
        }

        /// <summary>
        /// The customer who orders is the billing party; the goods are collected in the salon
        /// unless electronic payment was chosen (as in ArticoloSuggerito).
        /// </summary>
        public async void DoSave()
        {
            Analytics.TrackEvent("ProfiloDestinatario | Save");

            // Replaces any cliente already on the order. Apart from ID and the surname slot, which
            // holds App.NomeCliente, the billing fields are empty strings. Null recipient fields
            // also become empty strings, so an untouched form saves blanks instead of nulls.
            App.nuovoOrdine.cliente = new ClienteFatturazione
            {
                ID = App.ID_Cliente,
                Cognome = App.NomeCliente,
                Nome = "",
                Indirizzo = "",
                Comune = "",
                CAP = "",
                Provincia = "",
                CodiceFiscale = "",
                email = "",
                Destinatario = Destinatario ?? "",
                DestinatarioIndirizzo = DestinatarioIndirizzo ?? "",
                DestinatarioComune = DestinatarioComune ?? "",
                DestinatarioCAP = DestinatarioCAP ?? "",
                DestinatarioProvincia = DestinatarioProvincia ?? "",
                RitiroInNegozio = _pagamentoMerceSelezionato?.Descrizione != AppResources.PagamentoElettronico,
                NCellulare = await ScriviLeggiDatiLocali.LeggiNCellulare()
            };

            // The phone number has been read from local storage by this point, so the order is
            // complete when FineOrdine opens.
            await _navigationService.NavigateAsync("FineOrdine");
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        #endregion
    }
}
