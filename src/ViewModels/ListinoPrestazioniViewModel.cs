/*
 * Backs a page that shows a list of Prestazione items fetched from a web endpoint and cached on
 * disk with MonkeyCache, and lets the user filter it by group or re-sort it. InitializeAsync reads
 * the navigation parameters into _id_barbiere, _id_cliente and the origin flags, then calls
 * CreateList. CreateList gets the full list through LeggiPrestazioni, which checks the cache first
 * and otherwise calls LeggiPrestazioni2 under a Polly retry policy. It then sets per-item price
 * flags and builds ListaOrdinamenti. Picking an entry runs SceltaOrdinamentoEffettuata, which
 * calls Filtra when groups were loaded and Ordina otherwise. GoRefresh empties the cache entry and
 * runs CreateList again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Serves as the page's binding context and as its own ILoaderInterface: Show and Hide forward
    /// to the platform loader obtained through DependencyService.
    /// </summary>
    public class ListinoPrestazioniViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        INavigationService _navigationService;
        ObservableCollection<Ordinamento> _listaOrdinamenti = new ObservableCollection<Ordinamento>();
        DelegateCommand<Ordinamento> _selOrdinamentoCommand;
        Ordinamento _OrdinamentoSelezionato;
        string _ordinamentoSelected;
        string _nomebarbiere;
        
        bool _applicazionePersonalizzaIsTrue;
        /// <summary>
        /// Set only by InitializeAsync, and only when App.ID_BarbiereAppPersonalizzata is above
        /// zero. GoBack reads these two flags to choose between going back and going to MainPage.
        /// </summary>
        bool _sonoInFirstPage;
        bool _sonoInMainPage;
        bool _iswaiting;
        bool _isVisibleOrdinamento;
        bool _isRefreshing;
        bool _isVisibleFisso;
        bool _isVisibleIntervallo;
        bool _isVisibleAPartireDa;
        int _id_barbiere;
        int _id_cliente;

        /// <summary>
        /// Full list as read by LeggiPrestazioni. It is kept unfiltered so that Filtra can rebuild
        /// any group view from it. CreateList replaces it on each load, with null when nothing
        /// could be read.
        /// </summary>
        ObservableCollection<Prestazione> _listadavisualizzareCompleta = new ObservableCollection<Prestazione>();
        /// <summary>
        /// The filtered or sorted copy that the page shows. Filtra and Ordina replace it with a new
        /// collection each time, rather than reordering it in place.
        /// </summary>
        ObservableCollection<Prestazione> _listadavisualizzare;

        /// <summary>
        /// Starts empty and stays empty unless CreateList finds grouped items.
        /// SceltaOrdinamentoEffettuata uses its count to choose between filtering by group (Filtra)
        /// and sorting (Ordina).
        /// </summary>
        ObservableCollection<GruppoPrestazione> _listaGruppi = new ObservableCollection<GruppoPrestazione>();

        DelegateCommand<Prestazione> _selItemCommand;

        /// <summary>
        /// Created once and then reused. The parameter is the Ordinamento the user tapped.
        /// </summary>
        public DelegateCommand<Ordinamento> SelectOrdinamentoCommand
        {
            get
            {
                return _selOrdinamentoCommand
                    ?? (_selOrdinamentoCommand = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));
            }
        }

        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(GoBack);
            }
        }

        public DelegateCommand RefreshCommand
        {
            get
            {
                // Each read of this property returns a new command. Running it awaits GoRefresh,
                // so IsRefreshing goes back to false only after the list has been rebuilt.
                return new DelegateCommand(async () => { await GoRefresh(); });
            }
        }

        public DelegateCommand SegmentChangedCommand
        {
            get
            {
                return new DelegateCommand(SegmentChanged);
            }
        }

        public DelegateCommand<Prestazione> SelectItemCommand
        {
            get
            {
                return _selItemCommand
                    ?? (_selItemCommand = new DelegateCommand<Prestazione>(SceltaEffettuata));
            }
        }

        #region "Proprietà"

        public bool ApplicazionePersonalizzaIsTrue
        {
            get { return _applicazionePersonalizzaIsTrue; }
            set { SetProperty(ref _applicazionePersonalizzaIsTrue, value); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public Ordinamento OrdinamentoSelezionato
        {
            get { return _OrdinamentoSelezionato; }
            set { SetProperty(ref _OrdinamentoSelezionato, value); }
        }

        public ObservableCollection<Ordinamento> ListaOrdinamenti
        {
            get { return _listaOrdinamenti; }
            set { SetProperty(ref _listaOrdinamenti, value); }
        }

        public bool IsVisibleOrdinamento
        {
            get { return _isVisibleOrdinamento; }
            set { SetProperty(ref _isVisibleOrdinamento, value); }
        }

        public string OrdinamentoSelected
        {
            get { return _ordinamentoSelected; }
            set { SetProperty(ref _ordinamentoSelected, value); }
        }

        public string NomeBarbiere
        {
            get { return _nomebarbiere; }
            set { SetProperty(ref _nomebarbiere, value); }
        }

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public ObservableCollection<Prestazione> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        #endregion

        #region "Metodi"

        /// <summary>
        /// Only sets the navigation service and the personalized-app flag. The list is loaded later
        /// by InitializeAsync.
        /// </summary>
        public ListinoPrestazioniViewModel(INavigationService navigationService)
        {
            Show("un attimo...");

            _navigationService = navigationService;

            // A zero App.ID_BarbiereAppPersonalizzata means the app is not tied to a single
            // _id_barbiere. ApplicazionePersonalizzaIsTrue exposes that state to the view.
            if (App.ID_BarbiereAppPersonalizzata == 0)
            {
                ApplicazionePersonalizzaIsTrue = false;
                NomeBarbiere = _nomebarbiere;
            }
            else
            {
                ApplicazionePersonalizzaIsTrue = true;
            }

            ListaOrdinamenti = new ObservableCollection<Ordinamento>();
        }

        /// <summary>
        /// Moves the highlight from the current choice to paramData, then applies it.
        /// OrdinamentoSelezionato must be non-null on entry, because its old colours are reset
        /// first. CreateList therefore sets it before the first call, and in that case the reset
        /// and the new highlight land on the same object.
        /// </summary>
        void SceltaOrdinamentoEffettuata(Ordinamento paramData)
        {
            Analytics.TrackEvent("ListinoPrestazioni | SceltaOrdinamentoEffettuata");
            OrdinamentoSelezionato.ColorePeriodo = Color.White;
            OrdinamentoSelezionato.ColoreSfera = Color.Transparent;
            OrdinamentoSelezionato.IsActive = false;

            // This assignment must come after the reset of the old entry and before Filtra or
            // Ordina, because both of those read OrdinamentoSelezionato.
            OrdinamentoSelezionato = paramData;

            paramData.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;

            // A null or empty _listaGruppi means the entries are sort orders (Normale, PiuRecente,
            // PiuUsato) and go to Ordina. Otherwise they are groups and go to Filtra.
            if (_listaGruppi == null)
            {
                Ordina();
            }
            else
            {
                if (_listaGruppi.Count == 0)
                {
                    Ordina();
                }
                else
                {
                    Filtra();
                }
            }
        }

        /// <summary>
        /// Rebuilds the shown list from the complete list each time, so moving from one group to
        /// another never narrows an already-filtered list.
        /// </summary>
        void Filtra()
        {
            Analytics.TrackEvent("ListinoPrestazioni | Ordina ");

            Show("un attimo...");

            Task.Delay(200);

            if (_listadavisualizzareCompleta != null)
            {
                // ID 0 is the Tutto entry that CreateList puts first, and it shows every item
                // ordered by NProg. For example, choosing a group with ID 3 keeps only the items
                // whose ID_GruppoPrestazione is 3, still ordered by NProg.
                if (OrdinamentoSelezionato.ID > 0)
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).Where(item => item.ID_GruppoPrestazione == OrdinamentoSelezionato.ID));
                }
                else
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg));
                }
            }

            Hide();
        }

        /// <summary>
        /// Builds the same cache key as LeggiPrestazioni and empties it. Because the key is empty,
        /// the following CreateList skips the cache and, when online, asks the server again.
        /// </summary>
        public async Task GoRefresh()
        {
            Analytics.TrackEvent("ListinoPrestazioni | Refresh");
            IsRefreshing = true;
            // The key is built up from its parts. For example, _id_barbiere 5 and _id_cliente 12
            // give "ListaPrestazioni|5|12". An id of zero adds no segment.
            var chiave = "ListaPrestazioni";
            if (_id_barbiere > 0)
            {
                chiave = chiave + "|" + _id_barbiere.ToString();
            }
            if (_id_cliente > 0)
            {
                chiave = chiave + "|" + _id_cliente.ToString();
            }
            MonkeyCache.FileStore.Barrel.Current.Empty(chiave);
            await CreateList();
            IsRefreshing = false;
        }

        /// <summary>
        /// Chooses between going back and going to MainPage based on how the page was reached. With
        /// a personalized app and neither flag set, it does nothing.
        /// </summary>
        public void GoBack()
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                //App ha 1 barbiere solo
                if (_sonoInFirstPage == true)
                {
                    //mi arriva da FirstPage
                    _navigationService.GoBackAsync();
                }
                else if (_sonoInMainPage == true)
                {
                    //mi arriva dalla MainPage
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // iOS uses a relative navigation to MainPage. The other platforms use the
                        // absolute "/MainPage", which in Prism replaces the whole navigation
                        // stack.
                        _navigationService.NavigateAsync("MainPage");
                    }
                    else
                    {
                        _navigationService.NavigateAsync("/MainPage");
                    }
                }
            }
            else
            {
                // Without a personalized app, App.ID_ClienteNeutro decides the route: zero goes
                // back, and any other value goes to MainPage.
                if (App.ID_ClienteNeutro == 0)
                {
                    //Mi arriva da FirstPage
                    _navigationService.GoBackAsync();
                }
                else
                {
                    //Mi arriva dalla MainPage
                    if (Device.RuntimePlatform == "iOS")
                    {
                        _navigationService.NavigateAsync("MainPage");
                    }
                    else
                    {
                        _navigationService.NavigateAsync("/MainPage");
                    }
                }
            }
        }

        void SegmentChanged()
        {
            Analytics.TrackEvent("ListinoPrestazioni | SegmentChanged");
            Ordina();
        }

        /// <summary>
        /// Opens the DettaglioPrestazione page, passing the tapped item under the key "Scheda".
        /// </summary>
        void SceltaEffettuata(Prestazione paramData)
        {
            Analytics.TrackEvent("ListinoPrestazioni | SceltaEffettuata");

            NavigationParameters param = new NavigationParameters();
            param.Add("Scheda", paramData);
            _navigationService.NavigateAsync("DettaglioPrestazione", param);
        }

        /// <summary>
        /// Loads the full list and prepares it for display. A null or empty result shows the
        /// NessunaVoceListino alert and hides the sort bar. Otherwise the method builds either
        /// group entries or sort-order entries and selects a default one, which triggers the first
        /// filter or sort.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("ListinoPrestazioni | CreateList");

            IsWaiting = true;

            Show("un attimo...");

            // May wait a long time when online and nothing is cached, because LeggiPrestazioni
            // retries network failures with growing delays.
            _listadavisualizzareCompleta = await LeggiPrestazioni();

            IsWaiting = false;

            if (_listadavisualizzareCompleta != null)
            {
                if (_listadavisualizzareCompleta.Count > 0)
                {
                    //Esiste il listino
                    foreach (var item in _listadavisualizzareCompleta)
                    {
                        // Exactly one of the three price flags ends up true for each item. "F" and
                        // "I" get their own flag, and any other TipoPrezzo, including null, shows
                        // the "a partire da" form.
                        if (item.TipoPrezzo == "F")
                        {
                            item.IsVisiblePrezzoFisso = true;
                            item.IsVisiblePrezzoIntervallo = false;
                            item.IsVisiblePrezzoApartireDa = false;
                        }
                        else if (item.TipoPrezzo == "I")
                        {
                            item.IsVisiblePrezzoFisso = false;
                            item.IsVisiblePrezzoIntervallo = true;
                            item.IsVisiblePrezzoApartireDa = false;
                        }
                        else
                        {
                            item.IsVisiblePrezzoFisso = false;
                            item.IsVisiblePrezzoIntervallo = false;
                            item.IsVisiblePrezzoApartireDa = true;
                        }
                    }

                    // Cleared before rebuilding, so a refresh does not keep the entries from the
                    // previous load.
                    ListaOrdinamenti.Clear();

                    Prestazione s = new Prestazione();

                    // Any item whose Gruppo is not "" counts as grouped. A null Gruppo also passes
                    // this test, because null compares unequal to the empty string.
                    s = _listadavisualizzareCompleta.FirstOrDefault(p => p.Gruppo != "");

                    if (s != null)
                    {
                        //Esistono gruppi di prestazioni
                        _listaGruppi = new ObservableCollection<GruppoPrestazione>();
                        // Shows every item ordered by NProg while the groups are still loading.
                        // The Tutto selection below produces the same view.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg));

                        IsWaiting = true;
                        // This call uses _id_barbiere only. A null or empty result leaves the sort
                        // bar hidden and the list as ordered just above.
                        _listaGruppi = await LeggiInformazioniMancanti.LeggiGruppiPrestazioni(_id_barbiere);
                        IsWaiting = false;

                        if (_listaGruppi != null)
                        {
                            if (_listaGruppi.Count > 0)
                            {
                                // Replaced with a new collection instead of being cleared, so the
                                // view binds to the group entries that are built here.
                                ListaOrdinamenti = new ObservableCollection<Ordinamento>();
                                foreach (var gruppo in _listaGruppi)
                                {
                                    ListaOrdinamenti.Add(new Ordinamento()
                                    {
                                        Descrizione = gruppo.Descrizione,
                                        ID = gruppo.ID,
                                        NProg = gruppo.NProg,
                                        ColoreSfera = Color.Transparent,
                                        ColorePeriodo = Color.White,
                                        IsActive = false,
                                        Opacity = 0.5f
                                    });
                                }

                                // Inserted at index 0 with ID 0 and NProg -1. Filtra treats ID 0
                                // as "show all".
                                ListaOrdinamenti.Insert(0, new Ordinamento()
                                {
                                    ID = 0,
                                    Descrizione = AppResources.Tutto,
                                    NProg = -1,
                                    ColoreSfera = Color.Transparent,
                                    ColorePeriodo = Color.White,
                                    IsActive = false,
                                    Opacity = 0.5f
                                });

                                IsVisibleOrdinamento = true;

                                // Selecting Tutto first makes the initial view the whole list.
                                OrdinamentoSelezionato = ListaOrdinamenti[0];
                                SceltaOrdinamentoEffettuata(OrdinamentoSelezionato);
                            }
                            else
                            {
                                IsVisibleOrdinamento = false;
                            }
                        }
                        else
                        {
                            IsVisibleOrdinamento = false;
                        }
                    }
                    else
                    {
                        //Non esistono gruppi di prestazioni
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));

                        // The sort options appear only when some item has a Numero above 1. For
                        // example, Numero values 0, 1, 1 give a maximum of 1, so the bar stays
                        // hidden and the NProg/Descrizione order above remains.
                        var numeroMassimo = ListaDaVisualizzare.Max(p => p.Numero);
                        if (numeroMassimo > 1)
                        {
                            ListaOrdinamenti.Add(new Ordinamento()
                            {
                                Descrizione = AppResources.Normale,
                                ColoreSfera = Color.Transparent,
                                ColorePeriodo = Color.White,
                                IsActive = false,
                                Opacity = 0.5f
                            });

                            ListaOrdinamenti.Add(new Ordinamento()
                            {
                                Descrizione = AppResources.PiuRecente,
                                ColoreSfera = Color.Transparent,
                                ColorePeriodo = Color.White,
                                IsActive = false,
                                Opacity = 0.5f
                            });

                            ListaOrdinamenti.Add(new Ordinamento()
                            {
                                Descrizione = AppResources.PiuUsato,
                                ColoreSfera = Color.Transparent,
                                ColorePeriodo = Color.White,
                                IsActive = false,
                                Opacity = 0.5f
                            });

                            IsVisibleOrdinamento = true;

                            // Index 2 is the PiuUsato entry, so the first view is sorted by
                            // descending Numero. The entries carry no ID, and Ordina tells them
                            // apart by Descrizione alone.
                            OrdinamentoSelezionato = ListaOrdinamenti[2];
                            SceltaOrdinamentoEffettuata(OrdinamentoSelezionato);
                        }
                        else
                        {
                            IsVisibleOrdinamento = false;
                        }
                    }
                }
                else
                {
                    // A list that came back empty. The branch further down covers a null list,
                    // which is also what a failed download leaves after the retries.
                    IsVisibleOrdinamento = false;
                    await App.Current.MainPage.DisplayAlert(AppResources.Listino, AppResources.NessunaVoceListino, AppResources.AlertOK);
                }
            }
            else
            {
                IsVisibleOrdinamento = false;
                await App.Current.MainPage.DisplayAlert(AppResources.Listino, AppResources.NessunaVoceListino, AppResources.AlertOK);
            }

            Hide();
        }

        /// <summary>
        /// Returns the list for the current _id_barbiere and _id_cliente from the MonkeyCache
        /// barrel when it can, and from the server otherwise. When offline with nothing cached, it
        /// still falls through to the network call and its retries.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni()
        {
            Analytics.TrackEvent("ListinoPrestazioni | LeggiPrestazioni");

            var chiave = "ListaPrestazioni";

            if (_id_barbiere > 0)
            {
                chiave = chiave + "|" + _id_barbiere.ToString();
            }

            if (_id_cliente > 0)
            {
                chiave = chiave + "|" + _id_cliente.ToString();
            }

            var Lista = new ObservableCollection<Prestazione>();
            // Only NetworkAccess.Internet counts as connected. Any other state uses the cache
            // regardless of whether the entry has expired.
            var connected = Connectivity.NetworkAccess == NetworkAccess.Internet;

            if (!connected)
            {
                if (MonkeyCache.FileStore.Barrel.Current.Exists(chiave))
                {
                    return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<Prestazione>>(chiave);
                }
            }
            else
            {
                // When online, a cached entry is used only while its ten-minute lifetime has not
                // run out.
                if (!MonkeyCache.FileStore.Barrel.Current.IsExpired(chiave) && MonkeyCache.FileStore.Barrel.Current.Exists(chiave))
                {
                    return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<Prestazione>>(chiave);
                }
            }

            // Retries only on network-type exceptions, up to 5 times after the first try, waiting
            // 2^attempt seconds: 2, 4, 8, 16, 32, so about 62 seconds of waiting at most.
            // LeggiPrestazioni2 throws its failures, and once the policy gives up Lista is null.
            Lista = (await Policy
                  .Handle<WebException>()
                  .Or<HttpRequestException>()
                  .Or<TimeoutException>()
                  .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                  .ExecuteAndCaptureAsync(async () =>
                  {
                      return await LeggiPrestazioni2();
                  })).Result;

            // Only a non-empty list is cached, so an empty or failed answer is asked for again on
            // the next load.
            if (Lista != null)
            {
                if (Lista.Count > 0)
                {
                    MonkeyCache.FileStore.Barrel.Current.Add<
                    ObservableCollection<Prestazione>>(chiave, Lista, TimeSpan.FromMinutes(10));
                }
            }

            return Lista;
        }

        /// <summary>
        /// Performs a single POST to the ListaPrestazioni function and deserializes the JSON reply.
        /// It has no retry of its own, and LeggiPrestazioni wraps it in the retry policy.
        /// </summary>
        private async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2()
        {
            IsWaiting = true;
            Exception error = null;

            string risultato = "";

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    String URL_ListaPrestazioni = "https://functions.example/api/ListaPrestazioni";

                    // The function key for this URL comes from
                    // LeggiInformazioniMancanti.RecuperaKey and is sent in the x-functions-key
                    // header.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(URL_ListaPrestazioni));

                    // The body is a flat JSON object of strings. Note that id_cliente here is
                    // taken from App.ID_Cliente, not from _id_cliente, while the cache key uses
                    // _id_cliente.
                    var values = new Dictionary<string, string>
            {
                { "id_barbiere",_id_barbiere.ToString()},
                { "id_cliente",App.ID_Cliente.ToString()},
                { "conrighe","1"},
                { "soloprenotabili","0"}
            };

                    // The value is read once and stored on App, so later calls skip this request.
                    if (string.IsNullOrEmpty(App.OrdinePrenotazione))
                    {
                        App.OrdinePrenotazione = await LeggiInformazioniMancanti.LeggiOrdinePrenotazione();
                    }

                    // Only for this value of App.OrdinePrenotazione is id_postazione added, taken
                    // from LeggiPostazionePrincipale.
                    if (App.OrdinePrenotazione == "CHCOQUOR")
                    {
                        values.Add("id_postazione", await LeggiInformazioniMancanti.LeggiPostazionePrincipale());
                    }

                    var stringcontenuto = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(string.Format(URL_ListaPrestazioni), stringcontenuto);
                    // A non-success status throws HttpRequestException. The catch below captures
                    // it, and it is thrown again as a retryable failure.
                    response.EnsureSuccessStatusCode();
                    var stringresponse = await response.Content.ReadAsStringAsync();

                    risultato = stringresponse;
                }
            }
            catch (Exception err)
            {
                error = err;
            }

            // A failure is thrown to the retry policy, and once it gives up, as for a non-JSON
            // body, the list is null. Callers treat null like an empty price list. IsWaiting stays
            // true on this path.
            if (error != null)
            {
                Analytics.TrackEvent("ListinoPrestazioni | CreateList | KO");
                throw error;
            }

            IsWaiting = false;

            // The response body is deserialized only after a success status. An empty body
            // gives null.
            return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
        }

        /// <summary>
        /// Re-sorts the list that is currently shown, not the complete list, and chooses the order
        /// by comparing the selected entry's Descrizione with the localized names. Unlike Filtra,
        /// it never adds or removes items.
        /// </summary>
        void Ordina()
        {
            Analytics.TrackEvent("ListinoPrestazioni | Ordina ");
            if (ListaDaVisualizzare != null)
            {
                // Each order ends with Descrizione as the tie-breaker, so items with equal keys
                // keep a stable alphabetical order.
                if (OrdinamentoSelezionato.Descrizione == AppResources.Normale)
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                }
                else if (OrdinamentoSelezionato.Descrizione == AppResources.PiuRecente)
                {
                    // The latest booked first; never-booked services come last.
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.DataUltimaPrenotazione).ThenBy(item => item.Descrizione));
                }
                else if (OrdinamentoSelezionato.Descrizione == AppResources.PiuUsato)
                {
                    // The most used services first.
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.Numero).ThenBy(item => item.Descrizione));
                }
                else
                {
                    // Any other description, such as a group name, falls back to the same NProg
                    // then Descrizione order as Normale.
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                }
            }
        }

        #endregion

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Called by Prism before the page appears. Errors while reading the origin flags are
        /// swallowed, and the finally block still reads the ids and loads the list.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            Show("un attimo...");

            try
            {
                // The origin flags matter only in a personalized app. There, a missing
                // "_sonoInFirstPage" key means the page was opened from MainPage.
                if (App.ID_BarbiereAppPersonalizzata > 0)
                {
                    if (parameters.ContainsKey("_sonoInFirstPage"))
                    {
                        _sonoInFirstPage = parameters.GetValue<bool>("_sonoInFirstPage");
                    }
                    else
                    {
                        _sonoInMainPage = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The ids must be set before CreateList, because both the cache key and the
                // request body are built from them. A missing key leaves the id at zero, which
                // drops it from the cache key.
                if (parameters.ContainsKey("id_barbiere"))
                {
                    _id_barbiere = (int)parameters["id_barbiere"];
                }

                if (parameters.ContainsKey("id_cliente"))
                {
                    _id_cliente = (int)parameters["id_cliente"];
                }

                if (parameters.ContainsKey("nomebarbiere"))
                {
                    NomeBarbiere = parameters["nomebarbiere"].ToString();
                }

                // CreateList ends with Hide, so this second Hide only matters if the loader was
                // shown again in the meantime.
                await CreateList();
                Hide();
            }
        }

        #region "Loading Interface"

        /// <summary>
        /// Every Show call passes an empty string to the platform loader.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }

        #endregion
    }
}
