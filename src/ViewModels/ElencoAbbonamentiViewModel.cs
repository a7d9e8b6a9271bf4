/*
 * Shows the current client's subscriptions, loaded from a local cache or, when that is stale or
 * absent, from a web API with retries. OnNavigatedTo calls CreateList, which fills
 * ListaDaVisualizzareCompleta through LeggiListaAbbonamenti and then calls Filtra to build the
 * bound ListaDaVisualizzare. Filtra narrows the full list by TestoRicerca and, unless
 * LockIsVisible is true, drops items whose Quantita equals QuantitaConsumata. The search and lock
 * commands re-run it over the same in-memory list without refetching. Refresh removes the cache
 * entry first so the next load goes to the network, and IsWaiting and IsRefreshing drive the busy
 * indicators around these steps.
 */
using DebounceMonitoring;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Views;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.DeviceOrientation;
using Polly;
using Polly.Retry;
using Prism.AppModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class ElencoAbbonamentiViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Full unfiltered list from the last load; Filtra only reads it and builds new collections
        /// from it, so changing the search text or the lock toggle never touches the network.
        /// </summary>
        ObservableCollection<AbbonamentiGiftCardCliente> ListaDaVisualizzareCompleta = new ObservableCollection<AbbonamentiGiftCardCliente>();
        INavigationService _navigationService { get; set; }

        private DelegateCommand<string> _testofiltro;
        /// <summary>
        /// A new command is built on each get, unlike FiltroCommand and
        /// SelezionaAbbonamentoDaModificareCommand, which are created once and kept in their
        /// backing fields.
        /// </summary>
        public DelegateCommand BackCommand { get { return new DelegateCommand(GoBack); } }
        public DelegateCommand<string> FiltroCommand { get { return _testofiltro ?? (_testofiltro = new DelegateCommand<string>(Filtra)); } }
        public DelegateCommand RefreshCommand { get { return new DelegateCommand(Refresh); } }
        public DelegateCommand LockCommand { get { return new DelegateCommand(Lock); } }

        private DelegateCommand<AbbonamentiGiftCardCliente> _selezionaAbbonamentoDaModificareCommand;
        public DelegateCommand<AbbonamentiGiftCardCliente> SelezionaAbbonamentoDaModificareCommand { get { return _selezionaAbbonamentoDaModificareCommand ?? (_selezionaAbbonamentoDaModificareCommand = new DelegateCommand<AbbonamentiGiftCardCliente>(Modification)); } }

        private string _testoListaVuota;
        public string TestoListaVuota { get => _testoListaVuota; set { SetProperty(ref _testoListaVuota, value); } }

        private bool _isWaiting;
        public bool IsWaiting { get => _isWaiting; set { SetProperty(ref _isWaiting, value); } }

        private string _testoricerca;

        public string TestoRicerca
        {
            get => _testoricerca;
            set => SetProperty(ref _testoricerca, value);
        }

        /// <summary>
        /// Filtered, sorted list bound to the view; each Filtra run replaces it with a new
        /// collection rather than editing it in place.
        /// </summary>
        private ObservableCollection<AbbonamentiGiftCardCliente> _listadavisualizzare;
        public ObservableCollection<AbbonamentiGiftCardCliente> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        private bool _listaIsEmpty;
        public bool ListaIsEmpty
        {
            get { return _listaIsEmpty; }
            set { SetProperty(ref _listaIsEmpty, value); }
        }

        /// <summary>
        /// When true, closed subscriptions (Quantita equal to QuantitaConsumata) are shown as well;
        /// when false, Filtra keeps only those still open. It starts false, so the first load shows
        /// open ones only.
        /// </summary>
        private bool _lockIsVisible;
        public bool LockIsVisible
        {
            get { return _lockIsVisible; }
            set { SetProperty(ref _lockIsVisible, value); }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set { SetProperty(ref _isRefreshing, value); }
        }

        public ElencoAbbonamentiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Starts busy so the view shows the wait state until OnNavigatedTo finishes the first
            // load.
            IsWaiting = true;
        }

        public void GoBack()
        {
            // On iOS the relative "MainPage" pushes onto the current stack, while elsewhere the
            // leading slash makes Prism navigate absolutely and reset the stack to MainPage. The
            // returned task is not awaited.
            if (Device.RuntimePlatform == "iOS")
            {
                _navigationService.NavigateAsync("MainPage");
            }
            else
            {
                _navigationService.NavigateAsync("/MainPage");
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs on every navigation to this page, including coming back from the detail page, so
        /// the list is rebuilt each time (from cache when fresh). Being async void, any exception
        /// here reaches no caller.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await CreateList();
            IsWaiting = false;
        }

        public async Task CreateList()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoGiftCards | CreateList ");
            // LeggiListaAbbonamenti returns null after a failed fetch; the ?? turns that into an
            // empty list, so a failure shows its own alert and then the "no subscriptions" alert
            // below.
            ListaDaVisualizzareCompleta = await LeggiListaAbbonamenti() ?? new ObservableCollection<AbbonamentiGiftCardCliente>();
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    // Filtra ignores its argument and works from TestoRicerca and LockIsVisible.
                    Filtra("");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Elenco Abbonamenti", "Nessun abbonamento trovato.", "OK");
                    ListaIsEmpty = true;
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Elenco Abbonamenti", "Nessun abbonamento trovato.", "OK");
                ListaIsEmpty = true;
            }
        }

        /// <summary>
        /// Contains no await, so despite the async modifier it runs to completion synchronously on
        /// the caller's thread.
        /// </summary>
        async void Filtra(string paramData)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoAbbonamenti | Filtra ");
            IsWaiting = true;
            // Three cases: null search text (never typed), empty text (cleared) and non-empty
            // text; only the non-empty branch matches names and checks for an empty result after
            // the name filter.
            if (TestoRicerca != null)
            {
                if (TestoRicerca != "")
                {
                    try
                    {
                        // Case-insensitive substring match on NominativoCliente, e.g. "ros"
                        // matches "Rossi Mario". The descending order is replaced by the ascending
                        // sort applied in both branches below. If an item has a null
                        // NominativoCliente, the exception is caught below and ListaDaVisualizzare
                        // keeps its previous contents.
                        ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.Where(item => item.NominativoCliente.ToLower().Contains(TestoRicerca.ToLower())).OrderByDescending(item => item.NominativoCliente));
                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                            TestoListaVuota = Resources.AppResources.NessunAbbonamentoDaVisualizzare;
                        }
                        else
                        {
                            if (LockIsVisible == false)
                            {
                                // Keeps only subscriptions not fully consumed: an item with
                                // Quantita 10 and QuantitaConsumata 10 is dropped, one with 10 and
                                // 3 stays.
                                ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzare.Where(item => item.Quantita != item.QuantitaConsumata).OrderBy(item => item.NominativoCliente));
                                if (ListaDaVisualizzare.Count == 0)
                                {
                                    ListaIsEmpty = true;
                                    TestoListaVuota = Resources.AppResources.NessunAbbonamentoAttivoDaVisualizzare;
                                }
                            }
                            else
                            {
                                ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzare.OrderBy(item => item.NominativoCliente));
                                if (ListaDaVisualizzare.Count == 0)
                                {
                                    ListaIsEmpty = true;
                                    TestoListaVuota = Resources.AppResources.NessunAbbonamentoDaVisualizzare;
                                }
                            }
                            foreach (var tagliosuListaVisualizzabile in ListaDaVisualizzare)
                            {
                                // "##0.00" always gives at least one integer digit and exactly two
                                // decimals, using the current culture's separator: 5 becomes
                                // "5.00" (or "5,00" under an Italian culture) and 1234.5 becomes
                                // "1234.50".
                                tagliosuListaVisualizzabile.ImportoTotaleStringa = tagliosuListaVisualizzabile.Importo.ToString("##0.00");
                                tagliosuListaVisualizzabile.ImportoConsumatoStringa = tagliosuListaVisualizzabile.ImportoConsumato.ToString("##0.00");
                            }
                            ListaIsEmpty = false;
                        }
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    // Cleared search text: only the lock filter applies, over the whole list.
                    if (LockIsVisible == false)
                    {
                        ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.Where(item => item.Quantita != item.QuantitaConsumata).OrderBy(item => item.NominativoCliente));
                    }
                    else
                    {
                        ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.OrderBy(item => item.NominativoCliente));
                    }
                    foreach (var tagliosuListaVisualizzabile in ListaDaVisualizzare)
                    {
                        tagliosuListaVisualizzabile.ImportoTotaleStringa = tagliosuListaVisualizzabile.Importo.ToString("##0.00");
                        tagliosuListaVisualizzabile.ImportoConsumatoStringa = tagliosuListaVisualizzabile.ImportoConsumato.ToString("##0.00");
                    }
                    ListaIsEmpty = false;
                }
            }
            else
            {
                // Null search text, as on the first load: same lock filter as above, with the
                // empty-list message chosen according to which filter left nothing.
                if (LockIsVisible == false)
                {
                    ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.Where(item => item.Quantita != item.QuantitaConsumata).OrderBy(item => item.NominativoCliente));
                    if (ListaDaVisualizzare.Count == 0)
                    {
                        ListaIsEmpty = true;
                        TestoListaVuota = Resources.AppResources.NessunAbbonamentoAttivoDaVisualizzare;
                    }
                    else
                    {
                        foreach (var tagliosuListaVisualizzabile in ListaDaVisualizzare)
                        {
                            tagliosuListaVisualizzabile.ImportoTotaleStringa = tagliosuListaVisualizzabile.Importo.ToString("##0.00");
                            tagliosuListaVisualizzabile.ImportoConsumatoStringa = tagliosuListaVisualizzabile.ImportoConsumato.ToString("##0.00");
                        }
                        ListaIsEmpty = false;
                    }
                }
                else
                {
                    ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.OrderBy(item => item.NominativoCliente));
                    if (ListaDaVisualizzare.Count == 0)
                    {
                        ListaIsEmpty = true;
                        TestoListaVuota = Resources.AppResources.NessunAbbonamentoDaVisualizzare;
                    }
                    else
                    {
                        foreach (var tagliosuListaVisualizzabile in ListaDaVisualizzare)
                        {
                            tagliosuListaVisualizzabile.ImportoTotaleStringa = tagliosuListaVisualizzabile.Importo.ToString("##0.00");
                            tagliosuListaVisualizzabile.ImportoConsumatoStringa = tagliosuListaVisualizzabile.ImportoConsumato.ToString("##0.00");
                        }
                        ListaIsEmpty = false;
                    }
                }
            }

            IsWaiting = false;
        }

        async void Refresh()
        {
            // When DebounceHere reports this call as a repeat for this instance, the refresh is
            // skipped, so rapid repeated gestures start only one reload.
            if (DebounceMonitor.DebounceHere(this))
            {
                return;
            }
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoAbbonamenti | Refresh");
            IsRefreshing = true;
            // Must match the key built in LeggiListaAbbonamenti; removing the entry forces the
            // next load to call the API even when offline, since both cache branches there require
            // the entry to exist.
            var keyCache = $"LeggiListaAbbonamenti|{App.ID_Barbiere}";
            Barrel.Current.Empty(keyCache);
            await CreateList();
            IsRefreshing = false;
        }

        public void Lock()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoAbbonamenti | Lock ");
            // Toggling and then calling Filtra redraws from the in-memory list; the toast reports
            // the new state.
            LockIsVisible = !LockIsVisible;
            if (LockIsVisible)
            {
                Toast("Abbonamenti CHIUSI visibili");
            }
            else
            {
                Toast("Abbonamenti CHIUSI nascosti");
            }
            Filtra("");
        }

        private static void Toast(string Testo)
        {
            // Short toast of 1000 ms with black text; the background comes from the "PrimaryColor"
            // application resource, and the lookup or cast throws if that resource is missing or
            // not a Color.
            var toastConfig = new Acr.UserDialogs.ToastConfig(Testo);
            toastConfig.SetDuration(1000);
            toastConfig.MessageTextColor = Color.Black;
            toastConfig.SetBackgroundColor(((Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]));
            Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig);
        }

        async void Modification(AbbonamentiGiftCardCliente paramData)
        {
            // The target page receives the subscription's ID under the key "id".
            var p = new NavigationParameters
                {
                    { "id", paramData.ID },
                };
            await _navigationService.NavigateAsync(nameof(ListaPrenotazioniAssociateAbbonamento), p);
        }

        private async Task<System.Collections.ObjectModel.ObservableCollection<AbbonamentiGiftCardCliente>> LeggiListaAbbonamenti()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoAbbonamenti | LeggiListaAbbonamenti ");
            var keyCache = $"LeggiListaAbbonamenti|{App.ID_Barbiere}";
            ObservableCollection<AbbonamentiGiftCardCliente> ListaInformazioni = new ObservableCollection<AbbonamentiGiftCardCliente>();
            // Offline with a cached copy: the cached list is returned even if expired, so the user
            // still sees data without a connection.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Barrel.Current.Exists(keyCache))
            {
                return Barrel.Current.Get<ObservableCollection<AbbonamentiGiftCardCliente>>(keyCache);
            }
            else
            {
                // Reached when online or when nothing is cached; only a cached copy still within
                // its one-day lifetime is returned without a request.
                if (!Barrel.Current.IsExpired(keyCache) && Barrel.Current.Exists(keyCache))
                {
                    return Barrel.Current.Get<ObservableCollection<AbbonamentiGiftCardCliente>>(keyCache);
                }
                else
                {
                    // Up to five retries after the first attempt, waiting 2^n seconds each time
                    // (2, 4, 8, 16, 32), so a failing call can hold the screen about 62 seconds.
                    // Only WebException, HttpRequestException and TimeoutException trigger a
                    // retry; once the policy gives up the alert is shown here and the result is
                    // null.
                    var res = await Policy
                    .Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAndCaptureAsync(async () =>
                    {
                        return await LeggiListaAbbonamenti2();
                    });
                    // ExecuteAndCaptureAsync does not rethrow. Exceptions outside the three
                    // handled types end the call at once without retries but are still captured as
                    // a failure here, and on failure Result is null.
                    if (res.Outcome == OutcomeType.Failure)
                        await Application.Current.MainPage.DisplayAlert("Elenco Abbonamenti", "Ci sono stati dei problemi con la creazione dell'elenco degli abbonamenti.", "OK");
                    ListaInformazioni = res.Result;

                    if (ListaInformazioni != null)
                    {
                        if (ListaInformazioni.Count > 0)
                        {
                            // Only non-empty lists are cached, for one day, so an empty or failed
                            // result is requested again on the next load.
                            Barrel.Current.Add(key: keyCache, data: ListaInformazioni, expireIn: TimeSpan.FromDays(1));
                        }
                    }
                    return ListaInformazioni;
                }
            }
        }

        private async Task<System.Collections.ObjectModel.ObservableCollection<AbbonamentiGiftCardCliente>> LeggiListaAbbonamenti2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoAbbonamenti | LeggiListaAbbonamenti2 ");
            // Set on each attempt, retries included, and cleared before any rethrow, so the
            // indicator is off during the backoff waits between attempts.
            IsWaiting = true;
            Exception excc = null;
            string esitoRichiesta = "";

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://api-backend.example/api/ListaAbbonamenti";
                    // The function key is looked up for this URL before every request, including
                    // each retry.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    Dictionary<string, string> keyValues = new Dictionary<string, string>();
                    // A positive ID_BarbiereAppPersonalizzata takes precedence over ID_Barbiere.
                    // The body is JSON such as {"id_barbiere":"12","id_cliente":"34"}, with both
                    // values sent as strings.
                    if (App.ID_BarbiereAppPersonalizzata > 0)
                    {
                        keyValues.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString());
                    }
                    else
                    {
                        keyValues.Add("id_barbiere", App.ID_Barbiere.ToString());
                    }
                    keyValues.Add("id_cliente", App.ID_Cliente.ToString());
                    var httpContent = new StringContent(JsonConvert.SerializeObject(keyValues), Encoding.UTF8, "application/json");
                    HttpResponseMessage apiResponse = await client.PostAsync(String.Format(url), httpContent);
                    // A non-success status throws HttpRequestException, which the retry policy in
                    // LeggiListaAbbonamenti handles.
                    apiResponse.EnsureSuccessStatusCode();
                    var response = apiResponse.Content;
                    esitoRichiesta = await response.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                excc = ex;
            }

            IsWaiting = false;
            if (excc != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"ElencoAbbonamenti | LeggiListaAbbonamenti2 | KO");
                // Rethrowing after IsWaiting is reset lets the Polly policy see the exception's
                // type and decide whether to retry.
                throw excc;
            }
            // Deserialization runs outside the try, so malformed JSON throws a Newtonsoft
            // exception that the policy does not retry; a literal "null" body yields null.
            return JsonConvert.DeserializeObject<ObservableCollection<AbbonamentiGiftCardCliente>>(esitoRichiesta);
        }
    }
}
