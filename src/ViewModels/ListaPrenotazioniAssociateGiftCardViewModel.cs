/*
 * Lists the bookings linked to one gift card, chosen by the "id" navigation parameter, with a text
 * filter and a refresh command. OnNavigatedTo stores the id and calls CreateList. CreateList reads
 * the list through LeggiListaPrenotazioniAssociateGiftCard, which wraps an HTTP POST in a Polly
 * retry policy, shows an alert if every attempt fails and caches a non-empty result with
 * MonkeyCache. Filtra builds the bound ListaDaVisualizzare from the full list using TestoRicerca,
 * and Refresh empties the cache entry before rebuilding.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObneLin.Models;
using Microsoft.AppCenter.Analytics;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using DebounceMonitoring;
using Xamarin.Forms;
using ObneLin.Helpers;
using Newtonsoft.Json;
using System.Text;
using MonkeyCache.FileStore;

namespace ObneLin.ViewModels
{
    public class ListaPrenotazioniAssociateGiftCardViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Backing field for FiltroCommand, created on the first read and then reused. BackCommand
        /// and RefreshCommand instead build a new command on each read.
        /// </summary>
        private DelegateCommand<string> _testofiltro;
        /// <summary>
        /// Unfiltered list from the last read; it becomes null when every attempt fails.
        /// </summary>
        private ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> ListaDaVisualizzareCompleta = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();
        private INavigationService _navigationService;
        private string _listaPrenotazioni;
        private string _associate;
        private string _testoricerca;
        private bool _iswaiting;
        private bool _isRefreshing;
        private bool _listaIsEmpty;
        /// <summary>
        /// Gift card id sent to the web API. When the parameters have no "id" it keeps its old
        /// value, which is 0 on a new instance.
        /// </summary>
        private int id;
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> _listaDaVisualizzare;
        public DelegateCommand<string> FiltroCommand => _testofiltro ?? (_testofiltro = new DelegateCommand<string>(Filtra));
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);
        public ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> ListaDaVisualizzare
        {
            get { return _listaDaVisualizzare; }
            set { SetProperty(ref _listaDaVisualizzare, value); }
        }
        public bool ListaIsEmpty
        {
            get { return _listaIsEmpty; }
            set { SetProperty(ref _listaIsEmpty, value); }
        }
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        public string TestoRicerca
        {
            get { return _testoricerca; }
            set { SetProperty(ref _testoricerca, value); }
        }
        public string ListaPrenotazioni
        {
            get { return _listaPrenotazioni; }
            set { SetProperty(ref _listaPrenotazioni, value); }
        }
        public string Associate
        {
            get { return _associate; }
            set { SetProperty(ref _associate, value); }
        }
        public ListaPrenotazioniAssociateGiftCardViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Split() with no arguments breaks the resource text at whitespace. The first two
            // words form ListaPrenotazioni and the third forms Associate, so the text needs at
            // least three words or the indexing throws. For "A B C" the result is "A B" and "C".
            var temp = ObneLin.Resources.AppResources.ListaPrenotazioniAssociate.Split();
            ListaPrenotazioni = temp[0] + " " + temp[1];
            Associate = temp[2];
        }
        public void GoBack()
        {
            // Navigates to the ElencoGiftCard page by name instead of popping the navigation
            // stack.
            _navigationService.NavigateAsync("ElencoGiftCard");
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }
        /// <summary>
        /// Any exception that escapes CreateList is caught and dropped here, which leaves the
        /// current list and flags as they were.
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
            {
            }
        }
        /// <summary>
        /// A null or empty result only sets ListaIsEmpty, and ListaDaVisualizzare keeps what it
        /// held. A non-empty result goes through Filtra, so a search text already entered still
        /// applies.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("ElencoPrenotazioniAssociateGiftCard | CreateList ");
            ListaDaVisualizzareCompleta = await LeggiListaPrenotazioniAssociateGiftCard();
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    // Filtra does not read its argument; the filter text comes from TestoRicerca.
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
        /// Used by both FiltroCommand and CreateList. It contains no await, so it runs to the end
        /// synchronously.
        /// </summary>
        private async void Filtra(string paramData)
        {
            Analytics.TrackEvent("ElencoAbbonamenti | Filtra ");
            if (ListaDaVisualizzareCompleta == null)
            {
                ListaIsEmpty = true;
                return;
            }
            IsWaiting = true;
            // Null or empty search text shows the whole list. Any other text keeps the items whose
            // Descrizione contains it, ignoring case; for example, "gel" matches "Taglio e Gel".
            if (TestoRicerca != null)
            {
                if (TestoRicerca != "")
                {
                    try
                    {
                        // An item with a null Descrizione throws inside the query. The empty catch
                        // then leaves ListaDaVisualizzare and ListaIsEmpty unchanged, and
                        // IsWaiting is still reset below.
                        ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())));
                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                        }
                        else
                        {
                            foreach (var elemento in ListaDaVisualizzare)
                            {
                                // "##0.00" gives two decimals and at least one integer digit, so 5
                                // becomes 5.00 and 0.5 becomes 0.50, with the current culture's
                                // decimal separator.
                                elemento.ImportoStringa = elemento.Importo.ToString("##0.00");
                            }
                            ListaIsEmpty = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta);
                    foreach (var elemento in ListaDaVisualizzare)
                    {
                        elemento.ImportoStringa = elemento.Importo.ToString("##0.00");
                    }
                    ListaIsEmpty = false;
                }
            }
            else
            {
                ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta);
                foreach (var elemento in ListaDaVisualizzare)
                {
                    elemento.ImportoStringa = elemento.Importo.ToString("##0.00");
                }
                ListaIsEmpty = false;
            }
            IsWaiting = false;
        }

        private async void Refresh()
        {
            // A call that DebounceHere treats as too close to the previous one returns at once,
            // without touching the cache or the list.
            if (this.DebounceHere())
            {
                return;
            }
            Analytics.TrackEvent("ElencoPrenotazioniAssociateGiftCard | Refresh");

            IsRefreshing = true;
            // The same key that LeggiListaPrenotazioniAssociateGiftCard writes, e.g.
            // "LeggiListaPrenotazioniAssociateGiftCard|12" for barber 12. It has no gift-card id,
            // so all cards of one barber share the entry.
            string key = "LeggiListaPrenotazioniAssociateGiftCard" + "|" + App.ID_Barbiere.ToString();
            Barrel.Current.Empty(key);
            try
            {
                await CreateList();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even when CreateList throws, so the refresh indicator always stops.
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Returns the list from the web API, or null once the policy gives up. This class writes
        /// the result to the cache but never reads it back.
        /// </summary>
        private async Task<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>> LeggiListaPrenotazioniAssociateGiftCard()
        {
            Analytics.TrackEvent("ListaPrenotazioniAssociateGiftCard | LeggiListaPrenotazioniAssociateGiftCard ");
            string key = "LeggiListaPrenotazioniAssociateGiftCard" + "|" + App.ID_Barbiere.ToString();
            ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> lista = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();
            // Up to 5 retries after the first attempt, waiting 2, 4, 8, 16 and 32 seconds, which
            // is 62 seconds at most. LeggiListaPrenotazioniAssociateGiftCard2 throws its failures;
            // once the policy gives up the alert is shown here and the result is null.
            var res = await Policy
            .Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))) // exponential back-off: 2, 4, 8 etc
            .ExecuteAndCaptureAsync(async () =>
            {
                return await LeggiListaPrenotazioniAssociateGiftCard2();
            });
            // Exception types the policy does not handle are also captured by
            // ExecuteAndCaptureAsync. They end without a retry and reach this same Failure branch.
            if (res.Outcome == OutcomeType.Failure)
                await App.Current.MainPage.DisplayAlert("Elenco prenotazioni associate per carta regalo", "Ci sono stati dei problemi con la creazione dell'elenco.", "OK");
            lista = res.Result;
            // Only a non-empty list is cached, for one day, and an empty or null result leaves any
            // older entry in place.
            if (lista != null && lista.Count > 0)
            {
                Barrel.Current.Add(key, data: lista, expireIn: TimeSpan.FromDays(1));
            }
            return lista;
        }

        /// <summary>
        /// The function key is fetched for this URL and sent in the x-functions-key header. The
        /// body is {"id":"&lt;id&gt;"}, with the id as a string. A non-success status counts as a
        /// failure.
        /// </summary>
        private async Task<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>> LeggiListaPrenotazioniAssociateGiftCard2()
        {
            Analytics.TrackEvent("ListaPrenotazioniAssociateGiftCard | LeggiListaPrenotazioniAssociateGiftCard2 ");
            // IsWaiting is set and cleared within each attempt, so it is false during the back-off
            // waits between retries.
            IsWaiting = true;
            Exception _error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    string URLWEBAPI = "https://functions.example/api/ListaPrenotazioniGiftCardAbbonamento";
                    // The key is fetched again on each attempt, before the request is built.
                    var key = await LeggiInformazioniMancanti.RecuperaKey(URLWEBAPI);
                    client.DefaultRequestHeaders.Add("x-functions-key", key);
                    var valori = new System.Collections.Generic.Dictionary<string, string>();
                    valori.Add("id", id.ToString());
                    var stringcontent = new StringContent(
                            JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(string.Format(URLWEBAPI), stringcontent);
                    // A non-success status becomes an HttpRequestException, one of the types the
                    // retry policy handles, so it is retried.
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception error)
            {
                _error = error;
            }
            IsWaiting = false;

            // A failure is thrown to the retry policy. Once it gives up the user sees an alert and
            // the list is null, which CreateList treats as an empty list. So does a success body
            // that is not a JSON array.
            if (_error != null)
            {
                Analytics.TrackEvent("ListaPrenotazioniAssociateGiftCard | LeggiListaPrenotazioniAssociateGiftCard2 | KO");
                throw _error;
            }
            return JsonConvert.DeserializeObject<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>>(risultato);
        }



    }
}
