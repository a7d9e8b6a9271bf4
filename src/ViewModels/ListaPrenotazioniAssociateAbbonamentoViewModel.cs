/*
 * Shows the bookings linked to one subscription or gift card, identified by the "id" navigation
 * parameter. OnNavigatedTo stores the id and awaits CreateList. CreateList fetches the list, keeps
 * it as the full list and runs Filtra, which fills ListaDaVisualizzare and ListaIsEmpty from it.
 * The fetch wraps an HTTP POST in a Polly retry policy and stores non-empty results in the
 * MonkeyCache Barrel for one day. Refresh empties that cache entry and rebuilds the list.
 */
using System;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Text;
using DebounceMonitoring;
using System.Threading.Tasks;
using Prism.Common;

namespace ObneLin.ViewModels
{
    public class ListaPrenotazioniAssociateAbbonamentoViewModel : BindableBase, INavigatedAware
    {
        #region Command e dichiarazioni
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        private DelegateCommand<string> _testofiltro;
        /// <summary>
        /// FiltroCommand is created once and kept in _testofiltro. BackCommand and RefreshCommand
        /// instead return a new instance on every read.
        /// </summary>
        public DelegateCommand<string> FiltroCommand => _testofiltro ?? (_testofiltro = new DelegateCommand<string>(Filtra));
        private INavigationService _navigationService;
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);


        private ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> _listaDaVisualizzare;
        public ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> ListaDaVisualizzare
        {
            get { return _listaDaVisualizzare; }
            set { SetProperty(ref _listaDaVisualizzare, value); }
        }
        private bool _listaIsEmpty;


        public bool ListaIsEmpty
        {
            get { return _listaIsEmpty; }
            set { SetProperty(ref _listaIsEmpty, value); }
        }
        private bool _iswaiting;

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        private string _listaPrenotazioni;

        public string ListaPrenotazioni
        {
            get { return _listaPrenotazioni; }
            set { SetProperty(ref _listaPrenotazioni, value); }
        }

        private string _associate;

        public string Associate
        {
            get { return _associate; }
            set { SetProperty(ref _associate, value); }
        }
        private string _testoricerca;

        public string TestoRicerca
        {
            get { return _testoricerca; }
            set { SetProperty(ref _testoricerca, value); }
        }
        /// <summary>
        /// Sent in the request body. It stays 0, or keeps its previous value, when navigation
        /// passes no "id".
        /// </summary>
        int id = 0;
        /// <summary>
        /// Holds the full list from the last fetch. Filtra copies items out of it and never
        /// modifies it. CreateList sets it to null when the fetch fails.
        /// </summary>
        private ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> ListaDaVisualizzareCompleta = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();

        #endregion
        public ListaPrenotazioniAssociateAbbonamentoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;


            // An empty delimiter array makes Split break on white-space characters. The resource
            // text needs at least three words: the first two form ListaPrenotazioni and the third
            // becomes Associate. Example: "A B C" gives "A B" and "C". Fewer words throw
            // IndexOutOfRangeException in the constructor.
            char[] delimiter = { };
            string[] titoli = AppResources.ListaPrenotazioniAssociate.Split(delimiter);

            ListaPrenotazioni = titoli[0] + " " + titoli[1];
            Associate = titoli[2];

        }

        #region Funzioni

        /// <summary>
        /// Navigates by name to ElencoAbbonamenti rather than popping the navigation stack.
        /// </summary>
        public void GoBack()
        {
            _navigationService.NavigateAsync("ElencoAbbonamenti");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Any exception from CreateList is swallowed here. A failed load therefore leaves the
        /// displayed list as it was.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("id"))
            {
                id = parameters.GetValue<int>("id");
            }
            try
            {
                 await CreateList();
            }
            catch (Exception)
            { }


        }
        /// <summary>
        /// Both a null result and an empty list set ListaIsEmpty to true without touching
        /// ListaDaVisualizzare. Only a non-empty list goes through Filtra.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("ElencoPrenotazioniAssociateAbbonamento | CreateList ", null);


            ListaDaVisualizzareCompleta = await LeggiListaPrenotazioniAssociateAbbonamento();

            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    Filtra("");
                }
                else
                {
                    ListaIsEmpty = true;
                }
            }
            else
            {
                ListaIsEmpty = true;
            }
        }
        /// <summary>
        /// Filtering reads TestoRicerca, not paramData. Despite async, the method contains no
        /// await, so it runs to completion synchronously.
        /// </summary>
        private async void Filtra(string paramData)
        {
            Analytics.TrackEvent("ElencoAbbonamenti | Filtra ", null);
            if (ListaDaVisualizzareCompleta == null)
            {
                ListaIsEmpty = true;
                return;
            }

            IsWaiting = true;

            if (TestoRicerca != null)
            {
                if (TestoRicerca != "")
                {
                    try
                    {
                        // An item matches when the default ToString text of its DataOra contains
                        // the lowercased search text. Example: "12/05" keeps items whose date text
                        // includes that substring. If the query throws, the previous list and flag
                        // stay as they were.
                        ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta.Where(item => item.DataOra.ToString().Contains(TestoRicerca.ToLower())));
                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                        }
                        else
                        {
                            ListaIsEmpty = false;
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    // Null or empty search text shows a new copy of the whole list, so later
                    // filtering never alters the full list.
                    ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta);
                    ListaIsEmpty = false;
                }
            }
            else
            {
                ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta);
                ListaIsEmpty = false;
            }

            IsWaiting = false;

        }
        private async void Refresh()
        {
            // When DebounceHere reports a repeated call, the method returns without refreshing.
            if (this.DebounceHere())
            {
                return;
            }
            Analytics.TrackEvent("ListaPrenotazioniAssociateAbbonamento | Refresh", null);

            IsRefreshing = true;

            // This key must equal the one built in LeggiListaPrenotazioniAssociateAbbonamento.
            // Both use App.ID_Barbiere.
            string chiave = "LeggiListaPrenotazioniAssociateAbbonamento|" + App.ID_Barbiere.ToString();
            Barrel.Current.Empty(key: chiave);

            await CreateList();

            // IsRefreshing stays true until CreateList has rebuilt the list.
            IsRefreshing = false;


        }

        async Task<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>> LeggiListaPrenotazioniAssociateAbbonamento()
        {
            Analytics.TrackEvent("ListaPrenotazioniAssociateAbbonamento | LeggiListaPrenotazioniAssociateAbbonamento ", null);

            string key = "LeggiListaPrenotazioniAssociateAbbonamento|" + App.ID_Barbiere.ToString();
            ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> VerListaPrenotazioniAssociateAbbonamento = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();

            // Waits grow as 2^attempt seconds: 2, 4, 8, 16, 32, so up to 62 s over 5 retries.
            // LeggiListaPrenotazioniAssociateAbbonamento2 throws its failures; once the policy
            // gives up the alert is shown here and the result is null.
            var res = await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
    .ExecuteAndCaptureAsync(async () => await LeggiListaPrenotazioniAssociateAbbonamento2());
            if (res.Outcome == OutcomeType.Failure)
                await Application.Current.MainPage.DisplayAlert("Elenco prenotazioni associate per abbonamento", "Ci sono stati dei problemi con la creazione dell'elenco.", "OK");
            // On failure Polly leaves Result at its default, null, which CreateList treats as an
            // empty list. Exceptions of types the policy does not handle are captured at once as
            // failures, without retry.
            VerListaPrenotazioniAssociateAbbonamento = res.Result;

            if (VerListaPrenotazioniAssociateAbbonamento != null)
            {
                if (VerListaPrenotazioniAssociateAbbonamento.Count > 0)
                {
                    // Only a non-empty list is cached, for one day under key.
                    Barrel.Current.Add(key, VerListaPrenotazioniAssociateAbbonamento, TimeSpan.FromDays(1));
                }
            }
            return VerListaPrenotazioniAssociateAbbonamento;
        }

        async Task<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>> LeggiListaPrenotazioniAssociateAbbonamento2()
        {
            Analytics.TrackEvent("ListaPrenotazioniAssociateAbbonamento | LeggiListaPrenotazioniAssociateAbbonamento2 ", null);


            // Set at the start of every attempt, so it turns on again on each retry.
            IsWaiting = true;
            Exception error = null;

            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    string urlKey = "https://functions.example/api/ListaPrenotazioniGiftCardAbbonamento";
                    // The function key is fetched on every call, using the endpoint URL, and sent
                    // in the x-functions-key header.
                    string myKey = await LeggiInformazioniMancanti.RecuperaKey(urlKey);

                    client.DefaultRequestHeaders.Add("x-functions-key", myKey);

                    var dictionary = new Dictionary<string, string>();
                    // The body is a JSON object holding the id as a string. Example: id 42 gives
                    // {"id":"42"}.
                    dictionary.Add("id", id.ToString());

                    var content = new StringContent(JsonConvert.SerializeObject(dictionary), Encoding.UTF8, "application/json");

                    // urlKey contains no format placeholders, so string.Format returns it
                    // unchanged.
                    Uri uri = new Uri(string.Format(urlKey, string.Empty));
                    var response = await client.PostAsync(uri, content);
                    // A non-success status throws here and is handled below as an error, so only
                    // a success body is handed to JSON deserialization.
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // The exception is kept and rethrown only after IsWaiting is cleared, so the
                // waiting indicator turns off even when a request fails.
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("ListaPrenotazioniAssociateAbbonamento | LeggiListaPrenotazioniAssociateAbbonamento2 | KO", null);
                // Rethrowing lets the retry policy see WebException, HttpRequestException and
                // TimeoutException and try again.
                throw error;
            }
            else
            {
                // A body of "null" deserializes to null. Malformed JSON throws, and the policy
                // captures that as a failure.
                return JsonConvert.DeserializeObject<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>>(risultato);
            }
        }

        #endregion
    }
}
