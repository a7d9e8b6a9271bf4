/*
 * Drives the first booking step. It loads the services a client can book and lets the user pick
 * one, or several when multi-selection is on. It expands packages into their rows, asks for
 * workstations where needed and navigates on with the chosen list. InitializeAsync reads the
 * navigation parameters, CreateList fetches the services and builds the group or sort segments,
 * SceltaEffettuata and GoAvanti turn taps into ElencoPrestazioniScelte, and VaiAlProssimoStep
 * picks the next page from App.OrdinePrenotazione. Server reads go through Polly retries;
 * workstation data and the barber setting also go through a MonkeyCache Barrel that is read first
 * when offline or not expired. Booking progress is shared through static App members and the step
 * list handed to the next pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Transformations;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Polly;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCarousel.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements IInitializeAsync, so Prism calls InitializeAsync with the navigation parameters
    /// before the page shows. It also implements ILoaderInterface, so the loader can be shown and
    /// hidden through the view model itself, which forwards each call to the platform
    /// implementation resolved from DependencyService.
    /// </summary>
    public class PrenotaViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {

        #region Proprietà

        /// <summary>
        /// AvantiCommand, BackCommand and RefreshCommand build a new DelegateCommand on every read.
        /// The two generic commands are created on first read and then kept in _selOrdinamento and
        /// _selItemCommand.
        /// </summary>
        public DelegateCommand AvantiCommand => new DelegateCommand(GoAvanti);
        /// <summary>
        /// Passes the tapped Ordinamento to SceltaOrdinamentoEffettuata. That method treats it as a
        /// group filter or as a sort mode, depending on whether service groups were loaded.
        /// </summary>
        public DelegateCommand<Ordinamento> OrdinamentoCommand => _selOrdinamento ?? (_selOrdinamento = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(GoRefresh);
        /// <summary>
        /// Each tap on a service reaches SceltaEffettuata. With multi-selection on it toggles the
        /// item; otherwise it starts the rest of the booking flow at once.
        /// </summary>
        public DelegateCommand<Prestazione> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Prestazione>(SceltaEffettuata));

        private INavigationService _navigationService;

        /// <summary>
        /// Backing list for the segment control. CreateList fills it with one entry per service
        /// group plus an all entry, or with the three sort modes.
        /// </summary>
        ObservableCollection<Ordinamento> _listaOrdinamenti = new ObservableCollection<Ordinamento>();

        /// <summary>
        /// The working selection. It is filled by SceltaEffettuata and GoAvanti, joined by ID into
        /// cache keys and request bodies in LeggiPrePos and LeggiPrePos2, and passed on as
        /// "Prestazioni". Items added by a tap are the objects bound in the list view, so flags set
        /// on them (Attivo, Pacchetto, ID_PostazionePerRiga, ColoreTesto) also change what the list
        /// shows.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioniScelte = new ObservableCollection<Prestazione>();     // elenco prestazioni
        /// <summary>
        /// Full service list as the server returned it. Filtra rebuilds ListaDaVisualizzare from
        /// it, so switching group never loses items, and GoAvanti walks it in NProgMultiSelezione
        /// order.
        /// </summary>
        ObservableCollection<Prestazione> _listadavisualizzareCompleta = new ObservableCollection<Prestazione>();
        /// <summary>
        /// Service groups of the barber. When this holds at least one entry, the segments act as
        /// group filters (Filtra) rather than sort modes (Ordina). It starts empty, so sort mode
        /// applies until CreateList loads groups.
        /// </summary>
        ObservableCollection<GruppoPrestazione> _listaGruppi = new ObservableCollection<GruppoPrestazione>();
        /// <summary>
        /// True for a recurring booking, taken from the "Periodica" parameter. It removes packages
        /// from the list, turns multi-selection off and sends the flow to
        /// PrenotazionePeriodicaGiorno instead of PrenotaData.
        /// </summary>
        bool _periodica;
        /// <summary>
        /// Shown only when the NMinuti values of the full list add up to something other than zero;
        /// CreateList sets it.
        /// </summary>
        public bool IsVisibleNMinuti
        {
            get { return _isVisibleNMinuti; }
            set { SetProperty(ref _isVisibleNMinuti, value); }
        }
        private bool _isVisibleNMinuti;
        /// <summary>
        /// Bound to pull-to-refresh; GoRefresh raises and lowers it around the reload.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        private bool _isRefreshing;
        /// <summary>
        /// The client being booked for, from the "ID_ClienteCheStaPrenotando" parameter; it is sent
        /// as id_cliente when the list is read and passed to every next page. _nMinutiFasciaOraria
        /// receives the slot length from LeggiNMinutiFasciaOraria for recurring bookings.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando, _nMinutiFasciaOraria;
        private string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// Set in VaiAlProssimoStep from the barber setting; chooses between the workstation
        /// chooser with photos and the plain one.
        /// </summary>
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }
        private bool _sceltaPostazioneConFoto;
        /// <summary>
        /// Second line of the Avanti bar: number of picks, total price and total time, built in
        /// SceltaEffettuata while multi-selection is on.
        /// </summary>
        public string TestoAvantiDettaglio
        {
            get { return _testoAvantiDettaglio; }
            set { SetProperty(ref _testoAvantiDettaglio, value); }
        }
        string _testoAvantiDettaglio;
        public string TestoAvanti
        {
            get { return _testoAvanti; }
            set { SetProperty(ref _testoAvanti, value); }
        }
        string _testoAvanti;
        /// <summary>
        /// Avanti bar visibility. CreateList hides it, and SceltaEffettuata shows it in
        /// multi-selection while at least one service is picked.
        /// </summary>
        public bool IsVisibleAvanti
        {
            get { return _isVisibleAvanti; }
            set { SetProperty(ref _isVisibleAvanti, value); }
        }
        private bool _isVisibleAvanti;

        public ObservableCollection<Ordinamento> ListaOrdinamenti
        {
            get { return _listaOrdinamenti; }
            set { SetProperty(ref _listaOrdinamenti, value); }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        /// <summary>
        /// Segment control visibility. It is shown when groups were loaded or, without groups, when
        /// some service has Numero above 1.
        /// </summary>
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

        /// <summary>
        /// Activity flag raised before and lowered after server reads; LeggiPrePos2,
        /// LeggiPrePosPacchetto2, ChiediSceltaPostazioneBarbiere2, CreateList, SceltaEffettuata,
        /// VaiAlProssimoStep and InitializeAsync all set it.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        /// <summary>
        /// _multiSelezione is read from the barber setting in CreateList and forced off for
        /// CHCOQUOR and for recurring bookings. It switches SceltaEffettuata between toggle mode
        /// and direct booking, and adds conpostazioni to the list request.
        /// </summary>
        private bool _iswaiting, _isVisibleOrdinamento,_multiSelezione;
        /// <summary>
        /// What the list view shows. Every filter or sort assigns a new collection instead of
        /// changing this one in place, so the view rebinds through SetProperty.
        /// </summary>
        public ObservableCollection<Prestazione> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }
        private ObservableCollection<Prestazione> _listadavisualizzare;
        
        
        DelegateCommand<Prestazione> _selItemCommand;
        DelegateCommand<Ordinamento> _selOrdinamento;

        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Currently highlighted segment. SceltaOrdinamentoEffettuata restyles it before switching,
        /// so it has to be set before the first call; CreateList sets it.
        /// </summary>
        private Ordinamento OrdinamentoSelezionato;
        private string _ordinamentoSelected;
        /// <summary>
        /// Tax code of the client, read or typed in SceltaEffettuata when the barber requires one.
        /// </summary>
        private string CodiceFiscale;
        Prestazione prestazioneScelta;
        /// <summary>
        /// Workstation fixed for the booking. It can arrive as the "Postazione" parameter and is
        /// replaced in VaiAlProssimoStep when only one workstation fits. It is sent as
        /// id_postazione by LeggiPrestazioni2 and forwarded as "Postazione". It starts as an empty
        /// Postazione, not null.
        /// </summary>
        Postazione postazioneScelta = new Postazione();

        #endregion

        #region Costruttore
        /// <summary>
        /// Builds the four progress steps first, because InitializeAsync, SceltaEffettuata,
        /// GoAvanti and VaiAlProssimoStep write into them by index. The first step is active in the
        /// PrimaryColor resource; the rest are black at half opacity. It also resets shared booking
        /// state on App: a new package/workstation pair list, Qualunque false and an empty booking
        /// note, so values left by an earlier visit are cleared.
        /// </summary>
        public PrenotaViewModel(INavigationService navigationService)
        {
           
            _periodica = false;
            OrdinamentoSelected = "0";
            _navigationService = navigationService;
            if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                ListaStepsDaVisualizzare = new ObservableCollection<Step>
                {
                    new Step { Descrizione = "", IsActive = true, Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"], Opacity = 1.0f},
                    new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f},
                    new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f},
                    new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f},
                };
            }
            else
            {
                ListaStepsDaVisualizzare = new ObservableCollection<Step>
                {
                    new Step { Descrizione = "", IsActive = true, Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"], Opacity = 1.0f},
                    new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f},
                    new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f},
                    new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f},
                };
            }
            ListaOrdinamenti = new ObservableCollection<Ordinamento>();
            App.ElencoPostazionePrestazionePacchetto = new ObservableCollection<PostazionePrestazione>();
            App.Qualunque = false;
            App.PrenotazioneInCorsoNote = "";
        }
        #endregion

        #region Status
        /// <summary>
        /// Command entry point. It is async void because DelegateCommand takes an Action, so the
        /// command does not wait for Back to finish.
        /// </summary>
        public async void GoBack()
        {
            await Back();
        }

        /// <summary>
        /// With order CHCOQUOR it goes to the workstation chooser, passing the logged-in client
        /// App.ID_Cliente, Periodica false and the known workstations; the photo version is used
        /// when the barber setting asks for it. Otherwise it returns to MainPage: on iOS as a
        /// relative navigation, elsewhere with the absolute "/MainPage" URI, which in Prism
        /// replaces the whole navigation stack.
        /// </summary>
        private async Task Back()
        {
            if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("ID_ClienteCheStaPrenotando", App.ID_Cliente);
                parameters.Add("Periodica", false);

                // Copies App.ElencoPostazioni into a new collection, so the next page does not
                // receive the shared App instance itself.
                ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
                foreach (Postazione postazione in App.ElencoPostazioni)
                {
                    elencoPP.Add(postazione);
                }
                parameters.Add("elencoPP", elencoPP);

                bool sceltaConFoto = await LeggiInformazioniMancanti.LeggiSceltaPostazioneConFotoBarbiere();
                if (sceltaConFoto)
                {
                    parameters.Add("SceltaPostazioneConFoto", sceltaConFoto);
                    await _navigationService.NavigateAsync("PrenotaSceltaPostazioneConFoto", parameters);
                    return;
                }
                parameters.Add("SceltaPostazione", true);
                await _navigationService.NavigateAsync("PrenotaSceltaPostazione", parameters);
                return;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                await _navigationService.NavigateAsync("MainPage");
                return;
            }
            await _navigationService.NavigateAsync("/MainPage");
        }

        /// <summary>
        /// Reads the workstations that can serve the current selection. The cache key joins the
        /// selected IDs with "|": IDs 12 and 7 give "LeggiPrePos|12|7", and an empty selection
        /// gives "LeggiPrePos|". Offline, any stored entry is returned even if expired; online, an
        /// unexpired entry is returned. Otherwise the server is called with up to five retries,
        /// waiting 2, 4, 8, 16 and 32 seconds, on network, HTTP or timeout errors. Non-empty
        /// results are kept for 10 minutes.
        /// </summary>
        async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePos()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrePos");
            StringBuilder sb = new StringBuilder();

            ElencoPrestazioniScelte.Select(s => new { s.ID }).ToList().ForEach((s) =>
            {
                sb.Append(s.ID.ToString() + "|");
            });

            // Drops the trailing "|" left by the loop. A single pick "5|" becomes "5"; an empty
            // builder has length 0 and is left alone.
            if (sb.Length > 1)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            // A single-ID key has the same form as the key LeggiPrePosPacchetto builds for that
            // ID, so the two methods read each other's entries, with 10-minute or 24-hour expiry
            // depending on which one wrote the entry.
            string cachekey = "LeggiPrePos|" + sb.ToString();
            ObservableCollection<PostazionePrestazione> risultato = new ObservableCollection<PostazionePrestazione>();

            // Offline, a stored entry is used even if it has expired. If none exists, the code
            // falls through and still tries the network.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key: cachekey))
                {
                    return Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key: cachekey);
                }
            }

            if (!Barrel.Current.IsExpired(key: cachekey))
            {
                if (Barrel.Current.Exists(key: cachekey))
                {
                    return Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key: cachekey);
                }
            }
            
            // ExecuteAndCaptureAsync does not throw. When the six attempts are used up, or an
            // exception the policy does not handle escapes, Outcome is Failure, Result is null,
            // and null is what callers get.
            risultato = (await Policy.Handle<System.Net.WebException>().Or<System.Net.Http.HttpRequestException>().Or<System.TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiPrePos2())).Result;
            // Only a non-empty list is cached, so an empty answer is asked for again on the next
            // call.
            if (risultato != null)
            {
                if (risultato.Count > 0)
                {
                    Barrel.Current.Add(key: cachekey, data: risultato, expireIn: new TimeSpan(0, 10, 0));
                }
            }
        
            return risultato;
        }
        /// <summary>
        /// One POST to ListaPostazioniPerPrestazione, using the function key that
        /// LeggiInformazioniMancanti.RecuperaKey returns for that URL. Exceptions are caught only
        /// to lower IsWaiting and log the failure, then thrown again so the retry policy in
        /// LeggiPrePos sees them.
        /// </summary>
        async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePos2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrePos2");
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functionapp.example/api/ListaPostazioniPerPrestazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    var dict = new Dictionary<string, string>();
                    
                    StringBuilder sb = new StringBuilder();

                    ElencoPrestazioniScelte.Select(s => new { s.ID }).ToList().ForEach((s) =>
                    {
                        sb.Append(s.ID.ToString() + "|");
                    });

                    if (sb.Length > 1)
                    {
                        sb.Remove(sb.Length - 1, 1);
                    }
                    // When more than one picked item is Attivo, the joined IDs go under
                    // "prestazioni"; otherwise the same joined string goes under "id_prestazione".
                    // Example: picks 12 and 7, both active, send {"prestazioni":"12|7"}; a single
                    // pick 12 sends {"id_prestazione":"12"}.
                    if (ElencoPrestazioniScelte.Count(p => p.Attivo) > 1)
                    {
                        dict.Add("prestazioni", sb.ToString());
                    }
                    else
                    {
                        dict.Add("id_prestazione", sb.ToString());
                    }

                    // The dictionary is serialized as a flat JSON object of string values and
                    // posted as UTF-8 application/json.
                    var content = new StringContent(JsonConvert.SerializeObject(dict), Encoding.UTF8, "application/json");
                    var resp = await client.PostAsync(String.Format(url), content);
                    // A non-success status throws HttpRequestException, one of the types the retry
                    // policy handles, so it leads to another attempt.
                    resp.EnsureSuccessStatusCode();
                    risultato = await resp.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            // Lowered on both paths, before the exception is thrown again.
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrePos2 | KO");
                throw error;
            }
            // The body is deserialized only after a success status. A success body that is not
            // JSON would throw here, outside the catch.
            return JsonConvert.DeserializeObject<ObservableCollection<PostazionePrestazione>>(risultato);
        }
        /// <summary>
        /// Same cache pattern as LeggiPrePos, but for one service ID given by the caller, with
        /// entries kept for 24 hours. When the retries give up, an alert tells the user and null is
        /// returned. Every caller in this class checks for null before using the result.
        /// </summary>
        async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePosPacchetto(int id_Prestazione)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrePosPacchetto");
            string cachekey = "LeggiPrePos|" + id_Prestazione.ToString();
            ObservableCollection<PostazionePrestazione> risultato = new ObservableCollection<PostazionePrestazione>();

         
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key: cachekey))
                {
                    return Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key: cachekey);
                }
            }

            if (!Barrel.Current.IsExpired(key: cachekey))
            {
                if (Barrel.Current.Exists(key: cachekey))
                {
                    return Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key: cachekey);
                }
            }
            var res = await Policy.Handle<System.Net.WebException>().Or<System.Net.Http.HttpRequestException>().Or<System.TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiPrePosPacchetto2(id_Prestazione));
            // Failure covers both retries used up and an unhandled exception inside the delegate,
            // such as a body that fails to deserialize.
            if (res.Outcome == OutcomeType.Failure)
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.LeggiPostazioniPerPrestazione, AppResources.ElencoPosizioniMsg, AppResources.AlertOK);
            risultato = res.Result;

            if (risultato != null)
            {
                if (risultato.Count > 0)
                {
                    Barrel.Current.Add(key: cachekey, data: risultato, expireIn: new TimeSpan(24, 0, 0));
                }
            }

            return risultato;
        }

        /// <summary>
        /// Posts only {"id_prestazione": the given ID}, e.g. {"id_prestazione":"34"}. The current
        /// selection is not part of the body, so the answer depends on that one ID alone.
        /// </summary>
        async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePosPacchetto2(int id_Prestazione)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrePosPacchetto2");
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "";                    
                    var dict = new Dictionary<string, string>();
                    url = "https://functionapp.example/api/ListaPostazioniPerPrestazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    var prestazioneScelta = ElencoPrestazioniScelte.FirstOrDefault();
                    dict.Add("id_prestazione", id_Prestazione.ToString());
                    var content = new StringContent(JsonConvert.SerializeObject(dict), Encoding.UTF8, "application/json");
                    var resp = await client.PostAsync(String.Format(url), content);
                    resp.EnsureSuccessStatusCode();
                    risultato = await resp.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrePosPacchetto2 | KO");
                // Unlike LeggiPrePos, LeggiPrePosPacchetto tells the user about the failure once
                // the retry policy gives up.
                throw error;
            }
            return JsonConvert.DeserializeObject<ObservableCollection<PostazionePrestazione>>(risultato);
        }
        /// <summary>
        /// Empties the Barrel entry keyed by the current barber ID, then rebuilds the page through
        /// CreateList. The task from CreateList is not awaited here, so IsRefreshing returns to
        /// false as soon as CreateList reaches its first await, while loading goes on.
        /// </summary>
        public void GoRefresh()
        {
            IsRefreshing = true;
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Barbiere | Prenota | Refresh");
            var cachekey = "ListaGruppiPrestazioni|" + App.ID_Barbiere.ToString();
            Barrel.Current.Empty(cachekey);

            CreateList();

            IsRefreshing = false;
        }

        /// <summary>
        /// Restyles the previous segment as inactive and the tapped one in the ColoreVM resource.
        /// It then decides what the segment means from _listaGruppi: with no groups (null or empty)
        /// it is a sort mode applied by Ordina, otherwise a group filter applied by Filtra.
        /// OrdinamentoSelezionato must be set on entry. Tapping the active segment again restyles
        /// it off and back on.
        /// </summary>
        private void SceltaOrdinamentoEffettuata(Ordinamento paramData)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | SegmentChanged");

            OrdinamentoSelezionato.ColorePeriodo = Color.Black;
            OrdinamentoSelezionato.ColoreSfera = Color.Transparent;
            OrdinamentoSelezionato.IsActive = false;

            OrdinamentoSelezionato = paramData;

            paramData.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;

            if (_listaGruppi == null)
            {
                Ordina(paramData);
            }
            else
            {
                if (_listaGruppi.Count == 0)
                {
                    Ordina(paramData);
                }
                else
                {
                    Filtra();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the visible list from the full list, so any group can still be reached after
        /// filtering. A segment ID above 0 keeps only services whose ID_GruppoPrestazione equals
        /// it; the all entry with ID 0 shows everything. Both are ordered by NProg, and OrderBy is
        /// stable, so equal NProg values keep server order. Example: segment ID 3 shows only
        /// services of group 3.
        /// </summary>
        private void Filtra()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ListinoPrestazioni | Ordina ");
            if (_listadavisualizzareCompleta != null)
            {

                if (OrdinamentoSelezionato.ID > 0)
                {

                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).Where(item => item.ID_GruppoPrestazione == OrdinamentoSelezionato.ID));
                }

                else
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg));
                }
            }
        }
        /// <summary>
        /// Sorts the list already shown, not the full list, by comparing the segment text with
        /// localized resource strings. A segment whose Descrizione matches none of them leaves the
        /// list as it is. Normale orders by NProg, PiuRecente by DataUltimaPrenotazione newest
        /// first, and PiuUsato by Numero highest first; ties go by Descrizione.
        /// </summary>
        private void Ordina(Ordinamento paramData)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | Ordina ");
            if (ListaDaVisualizzare != null)
            {
                if (paramData.Descrizione == AppResources.Normale)
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                }
                else if (paramData.Descrizione == AppResources.PiuRecente)
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.DataUltimaPrenotazione).ThenBy(item => item.Descrizione));
                }
                else if (paramData.Descrizione == AppResources.PiuUsato)
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.Numero).ThenBy(item => item.Descrizione));
                }
            }
        }

        /// <summary>
        /// Loads the client's services and sets up the page. It reads multi-selection, fetches the
        /// full list, decides whether durations are shown and sets the price badges from
        /// TipoPrezzo. It then builds the segment control in group mode or sort mode and finally
        /// applies the recurring-booking restrictions. A null list, from failed retries, or an
        /// empty list hides the segments and shows the NessunaVoceListino alert.
        /// </summary>
        public async Task CreateList()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | CreateList");
            // Read before LeggiPrestazioni, because LeggiPrestazioni2 adds conpostazioni to the
            // request from this flag.
            _multiSelezione = await LeggiInformazioniMancanti.LeggiMultiSelezione();
            if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                _multiSelezione = false;
            }
            
            IsWaiting = true;
            // Id 0 asks for the client's full bookable list, without internal-use services.
            _listadavisualizzareCompleta = await LeggiPrestazioni(0, false);
            IsWaiting = false;
            if (_listadavisualizzareCompleta != null)
            {
                // Example: durations 0, 0 and 30 add up to 30, so the minutes are shown; all zeros
                // hide them.
                if (_listadavisualizzareCompleta.Sum(c => c.NMinuti) == 0)
                {
                    IsVisibleNMinuti = false;
                }
                else
                {
                    IsVisibleNMinuti = true;
                }
                if (_listadavisualizzareCompleta.Count > 0)
                {
                    foreach (Prestazione prestazione in _listadavisualizzareCompleta)
                    {                        
                        // Only "F" and "I" are recognized. Any other TipoPrezzo, including null,
                        // turns on the IsVisiblePrezzoApartireDa badge.
                        if (prestazione.TipoPrezzo == "F")
                        {
                            prestazione.IsVisiblePrezzoFisso = true;
                            prestazione.IsVisiblePrezzoIntervallo = false;
                            prestazione.IsVisiblePrezzoApartireDa = false;
                        }
                        else if (prestazione.TipoPrezzo == "I")
                        {
                            prestazione.IsVisiblePrezzoFisso = false;
                            prestazione.IsVisiblePrezzoIntervallo = true;
                            prestazione.IsVisiblePrezzoApartireDa = false;
                        }
                        else
                        {
                            prestazione.IsVisiblePrezzoFisso = false;
                            prestazione.IsVisiblePrezzoIntervallo = false;
                            prestazione.IsVisiblePrezzoApartireDa = true;
                        }                        
                    }


                    //Creo il segmentControl
                    ListaOrdinamenti.Clear();
                   
                    Prestazione prestazioneCercata = new Prestazione();
                    // Group mode starts when any service has a Gruppo different from ""; a null
                    // Gruppo also counts, since null is not equal to "".
                    if (_listadavisualizzareCompleta.FirstOrDefault(s => s.Gruppo != "") != null)
                    {
                        _listaGruppi = new ObservableCollection<GruppoPrestazione>();
                        // The list is shown in NProg order before the groups arrive. If the group
                        // read returns null or nothing, it stays that way with the segments
                        // hidden.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg));
                        IsWaiting = true;
                        _listaGruppi = await LeggiInformazioniMancanti.LeggiGruppiPrestazioni(App.ID_Barbiere);
                        IsWaiting = false;
                        if (_listaGruppi != null)
                        {
                            if (_listaGruppi.Count > 0)
                            {
                                ListaOrdinamenti = new ObservableCollection<Ordinamento>();
                                foreach (var gr in _listaGruppi)
                                {
                                    ListaOrdinamenti.Add(new Ordinamento { Descrizione = gr.Descrizione, ID = gr.ID, NProg = gr.NProg, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                                }                                
                                    
                                // The all entry has ID 0 and NProg -1 at index 0. Filtra treats ID
                                // 0 as no filter, so selecting it right away shows every service.
                                ListaOrdinamenti.Insert(0, new Ordinamento { ID = 0, Descrizione = AppResources.TuttoMaiuscolo, NProg = -1, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                                IsVisibleOrdinamento = true;
                                // Set before the call, because SceltaOrdinamentoEffettuata
                                // restyles the previous selection first; here previous and new are
                                // the same entry. With groups loaded the call goes to Filtra.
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
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                        // Sort modes are offered only when some service has Numero above 1; Max
                        // cannot fail here because the list has at least one item. Example: Numero
                        // values 0, 1, 1 give 1 and no segments; 0 and 3 give the three segments.
                        if (ListaDaVisualizzare.Max(s => s.Numero) > 1)
                        {
                            ListaOrdinamenti.Add(new Ordinamento { Descrizione = AppResources.Normale, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                            ListaOrdinamenti.Add(new Ordinamento { Descrizione = AppResources.PiuRecente, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                            ListaOrdinamenti.Add(new Ordinamento { Descrizione = AppResources.PiuUsato, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                            IsVisibleOrdinamento = true;
                            // Index 2 is PiuUsato, the default sort. The call sorts by it through
                            // Ordina while _listaGruppi is empty.
                            OrdinamentoSelezionato = ListaOrdinamenti[2];
                            SceltaOrdinamentoEffettuata(OrdinamentoSelezionato);
                        }
                        else
                        {
                            IsVisibleOrdinamento = false;
                        }
                    }
                    // Recurring booking: packages are filtered out and multi-selection is turned
                    // off, so every tap goes straight to the single-service flow.
                    if (_periodica)
                    {
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.Where(item => item.Pacchetto == false));
                        // All with a lambda that always returns true visits every item, because
                        // All stops only on false. Each text colour goes back to black, which
                        // clears the highlight of earlier multi-selection picks.
                        ListaDaVisualizzare.All(c =>
                        {
                            c.ColoreTesto = Color.Black;
                            return true;
                        });
                        _multiSelezione = false;
                        IsVisibleAvanti = false;
                    }
                    else
                    {
                        ListaDaVisualizzare.All(c =>
                        {
                            c.ColoreTesto = Color.Black;
                            return true;
                        });
                        // The Avanti bar starts hidden in both modes; SceltaEffettuata shows it
                        // once a multi-selection pick exists.
                        if (_multiSelezione)
                        {
                            IsVisibleAvanti = false;
                        }
                        else
                        {
                            IsVisibleAvanti = false;
                        }
                    }
                }
                else
                {
                    IsVisibleOrdinamento = false;
                    // Empty list: the segments are hidden and the visible list is left as it was.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Listino, AppResources.NessunaVoceListino, AppResources.AlertOK);
                }
            }
            else
            {
                IsVisibleOrdinamento = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.Listino, AppResources.NessunaVoceListino, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Retry wrapper around LeggiPrestazioni2 with the same policy as the workstation reads:
        /// five retries, 2 to 32 seconds apart. Nothing is cached. When every attempt fails the
        /// caller gets null, which CreateList turns into the alert. Id 0 reads the client's list;
        /// any other ID reads that single service.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | LeggiPrestazioni");
            ObservableCollection<Prestazione> listadavisualizzare = new ObservableCollection<Prestazione>();

            return (await Policy.Handle<System.Net.WebException>().Or<System.Net.Http.HttpRequestException>().Or<System.TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiPrestazioni2(id_PrestazioneSingola, ancheUsoInterno))).Result;

        }

        /// <summary>
        /// Builds one of two request bodies. With id 0 it asks for the client's bookable services
        /// with their rows (id_cliente, soloprenotabili, conrighe), adds ancheusointerno when asked
        /// and id_postazione while postazioneScelta is not null. With another id it asks for that
        /// service for the current barber, always including internal use. Example: id 0, no
        /// internal use, a workstation set and multi-selection on send id_cliente, soloprenotabili,
        /// conrighe, id_postazione and conpostazioni.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Exception error = null;
            string risultato = "";
            try
            {

                using (var client = new HttpClient())
                {
                    var url = "https://functionapp.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    var dict = new Dictionary<string, string>();
                    if (id_PrestazioneSingola == 0)
                    {
                        dict.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        dict.Add("soloprenotabili", "1");
                        dict.Add("conrighe", "1");
                        if(ancheUsoInterno)
                        {
                            dict.Add("ancheusointerno", "1");
                        }
                        if (postazioneScelta != null)
                        {
                            dict.Add("id_postazione", postazioneScelta.ID.ToString());
                        }
                    }
                    else
                        {
                        dict.Add("id", id_PrestazioneSingola.ToString());
                        dict.Add("id_barbiere", App.ID_Barbiere.ToString());
                        dict.Add("ancheusointerno", "1");
                    }

                    // Added in both cases, so a single-service read made during a multi-selection
                    // session also asks for workstations.
                    if(_multiSelezione)
                    {
                        dict.Add("conpostazioni", "1");
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(dict), Encoding.UTF8, "application/json");
                    var resp = await client.PostAsync(String.Format(url), content);
                    resp.EnsureSuccessStatusCode();
                    risultato = await resp.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | CreateList | KO");
                throw error;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
            }
        }
        /// <summary>
        /// Handles a tap on a service. In multi-selection it only toggles the pick and updates the
        /// Avanti bar, and GoAvanti finishes the flow later. Otherwise it may first require a valid
        /// tax code, then books at once: a plain service goes to VaiAlProssimoStep, and a package
        /// is expanded into its rows or additions, with workstation prompts, and sent to
        /// PrenotaData. In the package part OKCF is reused as a cancel flag: once set, navigation
        /// is skipped. The handler is async void, so callers do not wait for it.
        /// </summary>
        public async void SceltaEffettuata(Prestazione paramData)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | SceltaEffettuata");
            prestazioneScelta = paramData;
            if (_multiSelezione)
            {
                // Attivo doubles as the selected flag; the text colour follows it, PrimaryColor
                // when picked and black otherwise.
                paramData.Attivo = !(paramData.Attivo);
                if (paramData.Attivo)
                {
                    Color _colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreTesto = _colore;
                }
                else
                {
                    paramData.ColoreTesto = Color.Black;
                }

                // Membership is checked by ID, so a service tapped twice is removed on the second
                // tap. A missing duration is read before the service is added, so the total time
                // below includes it.
                if (ElencoPrestazioniScelte.FirstOrDefault(s => s.ID == paramData.ID) == null)
                {
                    if (paramData.NMinuti == 0)
                    {
                        paramData.NMinuti = await LeggiInformazioniMancanti.LeggiNMinutiPrestazione(paramData.ID);
                    }
                    ElencoPrestazioniScelte.Add(paramData);
                }
                else
                {
                    ElencoPrestazioniScelte.Remove(paramData);
                }

                // Example: picks of 30 and 45 minutes priced 15 and 20 give count 2, price 35 with
                // two decimals and time "01:15" from the hh:mm TimeSpan format. The word after the
                // count is the Scelta resource for one pick and Scelte otherwise.
                int tempCount = ElencoPrestazioniScelte.Count;
                if (tempCount > 0)
                {
                    IsVisibleAvanti = true;
                    int nMinutitemp = ElencoPrestazioniScelte.Sum(c => c.NMinuti); ;
                    TimeSpan timeElapsed = new TimeSpan(0, nMinutitemp, 0);

                    decimal prezzotemp = ElencoPrestazioniScelte.Sum(c => c.Prezzo);

                    StringBuilder sb = new StringBuilder();
                    sb.Append(AppResources.StringBuilderAvanti);

                    StringBuilder sb2 = new StringBuilder();
                    sb2.Append(tempCount.ToString() + " ");
                    if (tempCount == 1)
                    {
                        sb2.Append(AppResources.Scelta);
                    }
                    else
                    {
                        sb2.Append(AppResources.Scelte);
                    }

                    sb2.Append(" " + AppResources.Per + " " + String.Format(AppResources.SimboloEuro + " {0:N2}", prezzotemp) + " / " + String.Format("{0:hh\\:mm}", timeElapsed));

                    TestoAvanti = sb.ToString();
                    TestoAvantiDettaglio = sb2.ToString();
                }
                else
                {
                    TestoAvanti = "";
                    TestoAvantiDettaglio = "";
                    IsVisibleAvanti = false;
                }
            }
            else
            {
                bool OKCF = false;
                string risposta;

                // LeggiFEBarbiere decides whether this barber needs a tax code. The stored code is
                // read first, and the prompt loop runs only when that code fails
                // CheckCodiceFiscale.VerificaCodiceFiscale.
                if (await LeggiInformazioniMancanti.LeggiFEBarbiere(App.ID_Barbiere))
                {
                    OKCF = false;
                    IsWaiting = true;
                    risposta = await LeggiInformazioniMancanti.LeggiCodiceFiscale();
                    CodiceFiscale = risposta;
                    IsWaiting = false;
                    if (!CheckCodiceFiscale.VerificaCodiceFiscale(CodiceFiscale))
                    {
                        // Loop rules: OK with blank text asks again; an invalid code shows an
                        // alert and asks again; a valid code is upper-cased, saved and ends the
                        // loop. Cancel shows an alert and also ends the loop, so booking goes on
                        // without a valid code.
                        do
                        {
                            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                            {
                                InputType = InputType.Default,
                                OkText = AppResources.Avanti,
                                CancelText = AppResources.Annulla,
                                Message = AppResources.InserisciCodiceFiscale,
                                Title = AppResources.CodiceFiscaleObbligatorioPrenotazione,
                                Text = ""
                            });

                            if (result.Ok && !String.IsNullOrWhiteSpace(result.Text))
                            {
                                CodiceFiscale = result.Text.ToUpper();
                                if (!CheckCodiceFiscale.VerificaCodiceFiscale(CodiceFiscale))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio, AppResources.CodiceFiscaleValido, AppResources.AlertOK);
                                    
                                    OKCF = false;
                                }
                                else
                                {
                                    OKCF = true;
                                    // The save is started without awaiting it; booking does not
                                    // wait for it.
                                    _ = LeggiInformazioniMancanti.ScriviCodiceFiscale(CodiceFiscale);
                                }
                            }
                            else
                            {
                                if (!result.Ok)
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio, AppResources.CodiceFiscaleValidoPrimaDellaConferma, AppResources.AlertOK);
                                    OKCF = true;
                                }

                            }
                        } while (!OKCF);
                    }
                }
                // The single-service flow always starts from an empty selection, whatever earlier
                // taps left in it.
                ElencoPrestazioniScelte.Clear();

                // Plain service: it becomes step 0 of the progress bar, and App.NStepPrenotazione
                // moves to 1 before VaiAlProssimoStep, which writes the next step at that index.
                if (!paramData.Pacchetto)
                {
                    ElencoPrestazioniScelte.Add(paramData);
                    App.NStepPrenotazione = 0;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                    App.NStepPrenotazione = App.NStepPrenotazione + 1;

                    // The returned task is not awaited, so this handler returns while
                    // VaiAlProssimoStep is still reading and navigating.
                    VaiAlProssimoStep();
                }
                else
                {
                    // Package: step 0 gets the package name, and App.NStepPrenotazione is
                    // incremented from its current value, which InitializeAsync set to 0 for every
                    // order but CHCOQUOR.
                    ListaStepsDaVisualizzare[0].Descrizione = paramData.Descrizione;
                    ListaStepsDaVisualizzare[0].Opacity = 1.0f;
                    App.NStepPrenotazione = App.NStepPrenotazione + 1;

                    OKCF = false;


                    
                    
                    // ChiediPerOgniRigaPostazione decides whether each row gets its own
                    // workstation prompt. When it is off, the first workstation chosen
                    // (PrimaSceltaPostazione) is reused for later rows that offer it. With
                    // CHCOQUOR, the workstation already in postazioneScelta seeds that first
                    // choice.
                    bool ChiediPerOgniRigaPostazione = paramData.ChiediPerOgniRigaPostazione;
                    int PrimaSceltaPostazione = 0;
                    if(App.OrdinePrenotazione == "CHCOQUOR")
                    {
                        if(postazioneScelta != null)
                        {
                            PrimaSceltaPostazione = postazioneScelta.ID;
                        }
                    }

                    ObservableCollection<Postazione> listaPP = new ObservableCollection<Postazione>();
                    // LeggiAggiunte selects between two package modes. With it, the package is
                    // booked as one service plus additions picked from menus. Without it, the
                    // package's Righe are expanded into separate services and pauses.
                    if (await LeggiInformazioniMancanti.LeggiAggiunte())
                    {

                        // The barber setting comes back as text, and only the exact string "True"
                        // turns on workstation prompts.
                        if (await ChiediSceltaPostazioneBarbiere() == "True")
                        {

                            //Controllo se il servizio ha una sola postazione
                            var elencopp = await LeggiPrePosPacchetto(paramData.ID);
                            if (elencopp != null)
                            {
                                // A prompt is considered only when the server lists more than one
                                // workstation for the package. If just one of them is active it is
                                // assigned without asking.
                                if (elencopp.Count > 1)
                                {
                                    listaPP = new ObservableCollection<Postazione>();
                                    foreach (PostazionePrestazione prepos in elencopp)
                                    {
                                        if (prepos.Attivo)
                                        {
                                            // A workstation with no Descrizione is shown under its
                                            // Postazione name.
                                            var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                                            Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                            listaPP.Add(post);
                                        }
                                    }

                                    if (listaPP.Count == 1)
                                    {
                                        paramData.ID_PostazionePerRiga = listaPP[0].ID;                                        
                                    }
                                    else
                                    {
                                        string[] popup = new string[listaPP.Count];
                                        for (int i = 0; i < listaPP.Count; i++)
                                        {
                                            popup[i] = listaPP[i].Descrizione;
                                        }
                                        // ActionSheetAsync returns the tapped text, which is
                                        // matched back by Descrizione, so two workstations with
                                        // the same description resolve to the first one.
                                        string actionResult = await UserDialogs.Instance.ActionSheetAsync(AppResources.ScegliLaPostazionePer + " " + paramData.Descrizione, AppResources.Annulla, null, null, popup);
                                        if (actionResult == AppResources.Annulla)
                                        {
                                            OKCF = true;
                                        }
                                        else
                                        {
                                            // This local postazioneScelta hides the field only
                                            // inside this block. The field keeps the booking's
                                            // workstation for the navigation parameters built
                                            // later.
                                            var postazioneScelta = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);
                                            if (postazioneScelta != null)
                                            {
                                                paramData.ID_PostazionePerRiga = postazioneScelta.ID;
                                            }
                                        }
                                    }

                                    // The package and its workstation are recorded in
                                    // App.ElencoPostazionePrestazionePacchetto, which the
                                    // constructor resets on each visit.
                                    App.ElencoPostazionePrestazionePacchetto.Add(new PostazionePrestazione { ID_Postazione = paramData.ID_PostazionePerRiga, ID_Prestazione = paramData.ID });
                                }
                            }
                        }
                        // Pacchetto is cleared on the tapped object itself, so from here on that
                        // item counts as a plain service everywhere it is bound.
                        paramData.Pacchetto = false;
                        ElencoPrestazioniScelte.Add(paramData);
                        
                        // Additions come back as rows tagged with NGruppo. Each run of consecutive
                        // rows with the same NGruppo becomes one menu.
                        ObservableCollection<Prestazione> _elencoRigheAggiunte = await LeggiInformazioniMancanti.LeggiRighePrestazione(paramData.ID);

                        if (_elencoRigheAggiunte.Count > 0)
                        {
                            //Ho delle prestazioni addizionali, prima di chiederle...mi serve il granulo per sapere quanto pesano le aggiunte

                            ObservableCollection<Prestazione> listaPrestazioniAncheUsoInterno = await LeggiPrestazioni(0, true);
                            int iRighe = 0;
                            // Grouping example: NGruppo values 1, 1, 2 give a first pass over rows
                            // 0 and 1, which stops at row 2 with NGruppoCorrente set to 2 and
                            // iRighe to 2, and a second pass over row 2, after which iRighe 3 ends
                            // the loop. Values 1, 2, 1 give three menus, because only neighbouring
                            // rows are grouped.
                            int NGruppoCorrente = _elencoRigheAggiunte[0].NGruppo;
                            do
                            {
                                List<Prestazione> elencoAggiunteInUnGruppo = new List<Prestazione>();
                                for (int i = iRighe; i < _elencoRigheAggiunte.Count; i++)
                                {
                                    if (_elencoRigheAggiunte[i].NGruppo == NGruppoCorrente)
                                    {
                                        elencoAggiunteInUnGruppo.Add(_elencoRigheAggiunte[i]);
                                    }
                                    else
                                    {
                                        NGruppoCorrente = _elencoRigheAggiunte[i].NGruppo;
                                        break;
                                    }
                                }
                                iRighe = iRighe + elencoAggiunteInUnGruppo.Count();

                                if (elencoAggiunteInUnGruppo.Count > 0)
                                {

                                    int _avanti = 0;
                                    // The first row of a group decides whether the group is
                                    // optional. An optional group gets one extra entry, "Avanti",
                                    // at the end, so the user can skip it.
                                    if (elencoAggiunteInUnGruppo[0].Obbligatorio == false)
                                    {
                                        _avanti = 1;
                                    }

                                    string[] popup = new string[elencoAggiunteInUnGruppo.Count + _avanti];
                                    for (int ii = 0; ii < elencoAggiunteInUnGruppo.Count; ii++)
                                    {
                                        // Names, prices and durations come from the list that
                                        // includes internal-use services, since additions may not
                                        // be bookable on their own.
                                        var temp = listaPrestazioniAncheUsoInterno.FirstOrDefault(s => s.ID == elencoAggiunteInUnGruppo[ii].ID);
                                        if (temp != null)
                                        {
                                            popup[ii] = temp.Descrizione;
                                            if (temp.Prezzo > 0)
                                            {
                                                // The price is appended only when above zero, e.g.
                                                // "Name (12 €)".
                                                popup[ii] = popup[ii] + " (" + temp.Prezzo + " €)";
                                            }
                                        }
                                    }
                                    if (elencoAggiunteInUnGruppo[0].Obbligatorio == false)
                                    {
                                        popup[elencoAggiunteInUnGruppo.Count] = "Avanti";
                                    }
                                    string actionResult = await UserDialogs.Instance.ActionSheetAsync("Cosa vuoi aggiungere ?", AppResources.Annulla, null, null, popup);
                                    // Annulla ends the additions loop, clears the selection and
                                    // sets OKCF, so the package is not booked.
                                    if (actionResult == AppResources.Annulla)
                                    {
                                        OKCF = true;
                                        ElencoPrestazioniScelte.Clear();
                                        break;
                                    }
                                    var temp2 = actionResult;
                                    // Cutting at the first " (" recovers the service name from an
                                    // entry such as "Name (12 €)"; temp2 keeps the full text.
                                    int index = actionResult.IndexOf(" (");
                                    if (index > -1)
                                    {
                                        actionResult = actionResult.Substring(0, index);
                                    }

                                    //recupero la prestazione corrispondente
                                    Prestazione prestazioneTemp = listaPrestazioniAncheUsoInterno.FirstOrDefault(s => s.Descrizione == actionResult);
                                    // A pick with a duration is booked as a service. One without
                                    // duration only becomes the booking note in
                                    // App.PrenotazioneInCorsoNote, price text included, and a
                                    // later such pick replaces it. "Avanti" adds nothing unless a
                                    // service has that exact name.
                                    if (prestazioneTemp != null)
                                    {
                                        if (prestazioneTemp.NMinuti > 0)
                                        {
                                            ElencoPrestazioniScelte.Add(prestazioneTemp);
                                        }
                                        else
                                        {
                                            App.PrenotazioneInCorsoNote = temp2;
                                        }
                                    }
                                }
                            } while (iRighe < _elencoRigheAggiunte.Count);
                        }
                    }
                    else
                    {
                        // Righe holds the package rows as integers. A positive value is a service
                        // ID and 0 is skipped. A negative value is a pause: -15 becomes an item
                        // with ID -15, NMinuti 15 and a name built from the Pausa resource plus
                        // "15 min".
                        foreach (int id_prestazioneRiga in paramData.Righe)
                        {
                            if (id_prestazioneRiga > 0)
                            {                                
                                // Rows are looked up in the visible list first. A row not shown
                                // there, for example one hidden by a group filter, is read on its
                                // own with LeggiPrestazioni, which returns null after failed
                                // retries, hence the ?. operator.
                                Prestazione prestazione = ListaDaVisualizzare.FirstOrDefault(s => s.ID == id_prestazioneRiga);
                                if (prestazione == null)
                                {
                                    ObservableCollection<Prestazione> _listadavisualizzareCompletaTemp = new ObservableCollection<Prestazione>();
                                    _listadavisualizzareCompletaTemp = await LeggiPrestazioni(id_prestazioneRiga, false);
                                    prestazione = _listadavisualizzareCompletaTemp?.FirstOrDefault(s => s.ID == id_prestazioneRiga);
                                }
                                if (prestazione != null)
                                {
                                    ElencoPrestazioniScelte.Add(prestazione);
                                    var elencopp = await LeggiPrePosPacchetto(prestazione.ID);
                                    if (elencopp != null)
                                    {
                                        if (elencopp.Count > 0)
                                        {
                                            listaPP = new ObservableCollection<Postazione>();
                                            foreach (PostazionePrestazione prepos in elencopp)
                                            {
                                                if (prepos.Attivo)
                                                {
                                                    var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                                                    Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                                    listaPP.Add(post);
                                                }
                                            }
                                            // One active workstation: it is assigned, and it
                                            // becomes the first choice if none exists yet.
                                            if (listaPP.Count == 1)
                                            {
                                                prestazione.ID_PostazionePerRiga = listaPP[0].ID;
                                                if (PrimaSceltaPostazione == 0)
                                                {
                                                    PrimaSceltaPostazione = listaPP[0].ID;
                                                }
                                            }
                                            else
                                            {
                                                // With several workstations, PrimaSceltaPostazione
                                                // is reused when rows share a workstation and this
                                                // row's list contains it. A prompt follows when rows
                                                // choose each, when no first choice exists yet, or
                                                // when the first choice is not offered for this row.
                                                // Example: row one chose station 4; row two offers 4
                                                // and 6, so 4 is reused silently; row three offers 6
                                                // and 8, so a prompt appears.
                                                bool ChiediPerOgniRigaPostazioneTemp = false;
                                                
                                                if (ChiediPerOgniRigaPostazione == false)
                                                {
                                                    if (PrimaSceltaPostazione > 0)
                                                    {
                                                        if(listaPP.FirstOrDefault(s => s.ID == PrimaSceltaPostazione) == null)
                                                        {
                                                            ChiediPerOgniRigaPostazioneTemp = true;
                                                        }
                                                        else
                                                        {
                                                            ChiediPerOgniRigaPostazioneTemp = false;
                                                            prestazione.ID_PostazionePerRiga = PrimaSceltaPostazione;
                                                        }
                                                    }
                                                }
                                                if (ChiediPerOgniRigaPostazione || PrimaSceltaPostazione == 0 || (ChiediPerOgniRigaPostazione == false && PrimaSceltaPostazione > 0 && ChiediPerOgniRigaPostazioneTemp))
                                                {
                                                    string[] popup = new string[listaPP.Count];
                                                    for (int i = 0; i < listaPP.Count; i++)
                                                    {
                                                        popup[i] = listaPP[i].Descrizione;
                                                    }
                                                    string tempPrestazione = "";

                                                    // The prompt names the row when each row chooses.
                                                    // Otherwise it names the package, because the answer
                                                    // becomes the workstation reused for the package's
                                                    // later rows.
                                                    if (ChiediPerOgniRigaPostazione)
                                                    {
                                                        tempPrestazione = prestazione.Descrizione;
                                                    }
                                                    else
                                                    {
                                                        tempPrestazione = paramData.Descrizione;
                                                    }
                                                    string actionResult = await UserDialogs.Instance.ActionSheetAsync(AppResources.ScegliLaPostazionePer + " " + tempPrestazione, AppResources.Annulla, null, null, popup);
                                                    if (actionResult == AppResources.Annulla)
                                                    {
                                                        OKCF = true;
                                                        // Leaves the rows loop; with OKCF set, navigation is
                                                        // skipped.
                                                        break;
                                                    }

                                                    var postazioneScelta = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);
                                                    if (postazioneScelta != null)
                                                    {
                                                        prestazione.ID_PostazionePerRiga = postazioneScelta.ID;
                                                        PrimaSceltaPostazione = postazioneScelta.ID;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            else if (id_prestazioneRiga < 0)
                            {
                                //ho trovato una riga negativa per generare una pausa
                                ElencoPrestazioniScelte.Add(new Prestazione { Descrizione = AppResources.Pausa + " " + (id_prestazioneRiga * -1).ToString() + " min", ID = id_prestazioneRiga, NMinuti = (id_prestazioneRiga * -1) });
                            }
                        }
                    }

                    // On success the package ID is stored on the first item as
                    // ID_PrestazionePacchetto. listaPP is the last workstation list built, and the
                    // field postazioneScelta is passed when it is not null.
                    if (!OKCF)
                    {
                        if (ElencoPrestazioniScelte.Count > 0)
                        {
                            ElencoPrestazioniScelte[0].ID_PrestazionePacchetto = paramData.ID;
                        }
                        NavigationParameters parameters = new NavigationParameters();

                        parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                        parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                        parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                        parameters.Add("elencoPP", listaPP);
                        parameters.Add("step", ListaStepsDaVisualizzare);
                        parameters.Add("periodica", _periodica);
                        if (postazioneScelta != null)
                        {
                            parameters.Add("Postazione", postazioneScelta);
                        }

                        await _navigationService.NavigateAsync("PrenotaData", parameters);
                    }
                    else
                    {
                        // On cancel only the last item added is removed; after a cancel in an
                        // additions menu the list has already been cleared.
                        if (ElencoPrestazioniScelte.Count > 0)
                        {
                            ElencoPrestazioniScelte.RemoveAt(ElencoPrestazioniScelte.Count - 1);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Finishes a multi-selection, or a single picked package. It first settles workstations:
        /// with the barber setting on, each plain pick with several workstations gets a prompt;
        /// otherwise only workstations common to every pick are kept. It then orders the picks by
        /// NProgMultiSelezione, expands packages as SceltaEffettuata does, gives pauses a
        /// neighbour's workstation and navigates to PrenotaData. One plain pick goes through
        /// VaiAlProssimoStep; none shows an alert.
        /// </summary>
        private async void GoAvanti()
        {
            if ((ElencoPrestazioniScelte.Count > 1) || (ElencoPrestazioniScelte.Count == 1 && ElencoPrestazioniScelte[0].Pacchetto == true))
            {
                bool CicloInterrotto = false;
                ObservableCollection<Postazione> listaPP = new ObservableCollection<Postazione>();

                if (await ChiediSceltaPostazioneBarbiere() == "True")
                {

                    // Packages are skipped in this pass; their workstations are handled when they
                    // are expanded further on.
                    foreach (Prestazione prestazioneDaInserireDaRiga in ElencoPrestazioniScelte)
                    {
                        if (prestazioneDaInserireDaRiga.Pacchetto == false)
                        {
                            //Controllo se il servizio ha una sola postazione
                            ObservableCollection<PostazionePrestazione> elencopp = await LeggiPrePosPacchetto(prestazioneDaInserireDaRiga.ID);
                            if (elencopp != null)
                            {
                                if (elencopp.Count > 1)
                                {
                                    listaPP = new ObservableCollection<Postazione>();
                                    foreach (PostazionePrestazione prepos in elencopp)
                                    {
                                        if (prepos.Attivo)
                                        {
                                            var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                                            Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                            listaPP.Add(post);
                                        }
                                    }

                                    if (listaPP.Count == 1)
                                    {
                                        prestazioneDaInserireDaRiga.ID_PostazionePerRiga = listaPP[0].ID;
                                    }
                                    else
                                    {
                                        string[] popup = new string[listaPP.Count];
                                        for (int i = 0; i < listaPP.Count; i++)
                                        {
                                            popup[i] = listaPP[i].Descrizione;
                                        }
                                        // Annulla sets CicloInterrotto and leaves the loop, which
                                        // skips everything that follows, including navigation.
                                        string actionResult = await UserDialogs.Instance.ActionSheetAsync(AppResources.ScegliLaPostazionePer + " " + prestazioneDaInserireDaRiga.Descrizione, AppResources.Annulla, null, null, popup);
                                        if (actionResult == AppResources.Annulla)
                                        {
                                            CicloInterrotto = true;
                                            break;
                                        }

                                        var postazioneScelta = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);
                                        if (postazioneScelta != null)
                                        {
                                            prestazioneDaInserireDaRiga.ID_PostazionePerRiga = postazioneScelta.ID;
                                        }
                                    }
                                    App.ElencoPostazionePrestazionePacchetto.Add(new PostazionePrestazione { ID_Postazione = prestazioneDaInserireDaRiga.ID_PostazionePerRiga, ID_Prestazione = prestazioneDaInserireDaRiga.ID });
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Without the barber setting, workstations are counted across picks. The first
                    // active occurrence adds one with Conteggio 1, and each later occurrence adds
                    // 1. Example with three picks: a station listed for all three reaches 3 and is
                    // kept; one listed for two reaches 2 and is dropped.
                    ObservableCollection<Postazione> listaPPTemp = new ObservableCollection<Postazione>();
                    foreach (Prestazione prestazioneDaInserireDaRiga in ElencoPrestazioniScelte)
                    {
                        
                        var elencopp = await LeggiPrePosPacchetto(prestazioneDaInserireDaRiga.ID);
                        if (elencopp != null)
                        {
                            if (elencopp.Count > 0)
                            {
                                foreach (PostazionePrestazione prepos in elencopp)
                                {
                                    var temp = listaPPTemp.FirstOrDefault(s => s.ID == prepos.ID_Postazione);
                                    if (temp == null)
                                    {
                                        if (prepos.Attivo)
                                        {
                                            var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                                            Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black, Conteggio = 1 };
                                            listaPPTemp.Add(post);
                                        }
                                    }
                                    else
                                    {
                                        temp.Conteggio = temp.Conteggio + 1;
                                    }
                                }
                            }
                        }
                    }
                    foreach (Postazione postazione in listaPPTemp)
                    {
                        // Kept only when the count equals the number of picks, i.e. the station
                        // serves every picked service.
                        if (postazione.Conteggio == ElencoPrestazioniScelte.Count)
                        {
                            listaPP.Add(postazione);
                        }
                    }
                }

                if (!CicloInterrotto)
                {
                    string titolo = "";
                    // Progress step 0 shows the single pick's name or the Varie resource, and
                    // NStepPrenotazione moves to 1.
                    if (ElencoPrestazioniScelte.Count == 1)
                    {
                        titolo = ElencoPrestazioniScelte[0].Descrizione;
                    }
                    else
                    {
                        titolo = AppResources.Varie;
                    }
                    App.NStepPrenotazione = 0;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = titolo;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                    App.NStepPrenotazione = App.NStepPrenotazione + 1;

                    ObservableCollection<Prestazione> ElencoPrestazioniScelteEOrdinate = new ObservableCollection<Prestazione>();

                    // The booking order comes from walking the full list in NProgMultiSelezione
                    // order, not from the order of taps; picks missing from
                    // _listadavisualizzareCompleta are not carried over.
                    ObservableCollection<Prestazione> listaPrestazioniOrdinate = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProgMultiSelezione));

                    CicloInterrotto = false;
                    foreach (Prestazione itemOrdinato in listaPrestazioniOrdinate)
                    {
                        Prestazione prestazioneDaInserireDaRiga = ElencoPrestazioniScelte.FirstOrDefault(s => s.ID == itemOrdinato.ID);
                        if (prestazioneDaInserireDaRiga != null)
                        {
                            if (prestazioneDaInserireDaRiga.Pacchetto == false)
                            {
                                ElencoPrestazioniScelteEOrdinate.Add(prestazioneDaInserireDaRiga);
                            }
                            else
                            {
                                // Same package handling as in SceltaEffettuata, with
                                // PrimaSceltaPostazione starting at 0 for each package.
                                bool ChiediPerOgniRigaPostazione = prestazioneDaInserireDaRiga.ChiediPerOgniRigaPostazione;
                                int PrimaSceltaPostazione = 0;

                                // listaPP is reset for each package, so after the loop it holds
                                // the list of the last package processed, or the list built in the
                                // first pass when no package was picked.
                                listaPP = new ObservableCollection<Postazione>();
                                if (await LeggiInformazioniMancanti.LeggiAggiunte())
                                {

                                    if (await ChiediSceltaPostazioneBarbiere() == "True")
                                    {
                                       
                                        //Controllo se il servizio ha una sola postazione
                                        var elencopp = await LeggiPrePosPacchetto(prestazioneDaInserireDaRiga.ID);
                                        if (elencopp != null)
                                        {
                                            if (elencopp.Count > 1)
                                            {
                                                listaPP = new ObservableCollection<Postazione>();
                                                foreach (PostazionePrestazione prepos in elencopp)
                                                {
                                                    if (prepos.Attivo)
                                                    {
                                                        var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                                                        Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                                        listaPP.Add(post);
                                                    }
                                                }

                                                if (listaPP.Count == 1)
                                                {
                                                    prestazioneDaInserireDaRiga.ID_PostazionePerRiga = listaPP[0].ID;
                                                }
                                                else
                                                {
                                                    string[] popup = new string[listaPP.Count];
                                                    for (int i = 0; i < listaPP.Count; i++)
                                                    {
                                                        popup[i] = listaPP[i].Descrizione;
                                                    }
                                                    string actionResult = await UserDialogs.Instance.ActionSheetAsync(AppResources.ScegliLaPostazionePer + " " + prestazioneDaInserireDaRiga.Descrizione, AppResources.Annulla, null, null, popup);
                                                    if (actionResult == AppResources.Annulla)
                                                    {
                                                        CicloInterrotto = true;
                                                        // This break leaves the loop over the ordered list,
                                                        // and CicloInterrotto stops navigation.
                                                        break;
                                                    }

                                                    var postazioneScelta = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);
                                                    if (postazioneScelta != null)
                                                    {
                                                        prestazioneDaInserireDaRiga.ID_PostazionePerRiga = postazioneScelta.ID;
                                                    }
                                                }
                                                App.ElencoPostazionePrestazionePacchetto.Add(new PostazionePrestazione { ID_Postazione = prestazioneDaInserireDaRiga.ID_PostazionePerRiga, ID_Prestazione = prestazioneDaInserireDaRiga.ID });
                                            }
                                        }
                                    }
                                       
                                    prestazioneDaInserireDaRiga.Pacchetto = false;
                                    ElencoPrestazioniScelteEOrdinate.Add(prestazioneDaInserireDaRiga);

                                    // Additions are grouped by consecutive NGruppo exactly as in
                                    // SceltaEffettuata.
                                    ObservableCollection<Prestazione> _elencoRigheAggiunte = await LeggiInformazioniMancanti.LeggiRighePrestazione(prestazioneDaInserireDaRiga.ID);

                                    if (_elencoRigheAggiunte.Count > 0)
                                    {
                                        //Ho delle prestazioni addizionali, prima di chiederle...mi serve il granulo per sapere quanto pesano le aggiunte

                                        ObservableCollection<Prestazione> listaPrestazioniAncheUsoInterno = await LeggiPrestazioni(0, true);
                                        int iRighe = 0;
                                        int NGruppoCorrente = _elencoRigheAggiunte[0].NGruppo;
                                        do
                                        {
                                            List<Prestazione> elencoAggiunteInUnGruppo = new List<Prestazione>();
                                            for (int i = iRighe; i < _elencoRigheAggiunte.Count; i++)
                                            {
                                                if (_elencoRigheAggiunte[i].NGruppo == NGruppoCorrente)
                                                {
                                                    elencoAggiunteInUnGruppo.Add(_elencoRigheAggiunte[i]);
                                                }
                                                else
                                                {
                                                    NGruppoCorrente = _elencoRigheAggiunte[i].NGruppo;
                                                    break;
                                                }
                                            }
                                            iRighe = iRighe + elencoAggiunteInUnGruppo.Count();

                                            if (elencoAggiunteInUnGruppo.Count > 0)
                                            {

                                                int _avanti = 0;
                                                if (elencoAggiunteInUnGruppo[0].Obbligatorio == false)
                                                {
                                                    _avanti = 1;
                                                }

                                                string[] popup = new string[elencoAggiunteInUnGruppo.Count + _avanti];
                                                for (int ii = 0; ii < elencoAggiunteInUnGruppo.Count; ii++)
                                                {
                                                    var temp = listaPrestazioniAncheUsoInterno.FirstOrDefault(s => s.ID == elencoAggiunteInUnGruppo[ii].ID);
                                                    if (temp != null)
                                                    {
                                                        // Here the price is always appended, even when zero,
                                                        // e.g. "Name (0 €)"; cutting at " (" still recovers
                                                        // the name.
                                                        popup[ii] = temp.Descrizione + " (" + temp.Prezzo + " €)";
                                                    }
                                                }
                                                if (elencoAggiunteInUnGruppo[0].Obbligatorio == false)
                                                {
                                                    popup[elencoAggiunteInUnGruppo.Count] = "Avanti";
                                                }
                                                string actionResult = await UserDialogs.Instance.ActionSheetAsync("Cosa vuoi aggiungere ?", AppResources.Annulla, null, null, popup);
                                                if (actionResult == AppResources.Annulla)
                                                {
                                                    CicloInterrotto = true;                                                    
                                                    // Leaves only the additions loop. The outer loop
                                                    // goes on, but CicloInterrotto blocks navigation at
                                                    // the end.
                                                    break;
                                                }

                                                var temp2 = actionResult;
                                                int index = actionResult.IndexOf(" (");
                                                if (index > -1)
                                                {
                                                    actionResult = actionResult.Substring(0, index);
                                                }

                                                //recupero la prestazione corrispondente
                                                Prestazione prestazioneTemp = listaPrestazioniAncheUsoInterno.FirstOrDefault(s => s.Descrizione == actionResult);
                                                if (prestazioneTemp != null)
                                                {
                                                    if (prestazioneTemp.NMinuti > 0)
                                                    {
                                                        ElencoPrestazioniScelteEOrdinate.Add(prestazioneTemp);
                                                    }
                                                    else
                                                    {
                                                        App.PrenotazioneInCorsoNote = temp2;
                                                    }
                                                }
                                            }
                                        } while (iRighe < _elencoRigheAggiunte.Count);
                                    }
                                }
                                else
                                {
                                    // Rows follow the same rules as in SceltaEffettuata: positive
                                    // IDs are services, negative ones are pauses and 0 is skipped.
                                    foreach (int id_prestazioneRiga in prestazioneDaInserireDaRiga.Righe)
                                    {
                                        if (id_prestazioneRiga > 0)
                                        {
                                            
                                            Prestazione prestazione = ListaDaVisualizzare.FirstOrDefault(s => s.ID == id_prestazioneRiga);
                                            if (prestazione == null)
                                            {
                                                ObservableCollection<Prestazione> _listadavisualizzareCompletaTemp = new ObservableCollection<Prestazione>();
                                                _listadavisualizzareCompletaTemp = await LeggiPrestazioni(id_prestazioneRiga, false);
                                                prestazione = _listadavisualizzareCompletaTemp.FirstOrDefault(s => s.ID == id_prestazioneRiga);
                                            }
                                            if (prestazione != null)
                                            {
                                                ElencoPrestazioniScelteEOrdinate.Add(prestazione);
                                                // With a single pick, the package ID is stored on
                                                // the first ordered item, as SceltaEffettuata does.
                                                if (ElencoPrestazioniScelte.Count == 1)
                                                {
                                                    if(ElencoPrestazioniScelteEOrdinate.Count > 0)
                                                    {
                                                        ElencoPrestazioniScelteEOrdinate[0].ID_PrestazionePacchetto = prestazioneDaInserireDaRiga.ID;
                                                    }
                                                }
                                                var elencopp = await LeggiPrePosPacchetto(prestazione.ID);
                                                if (elencopp != null)
                                                {
                                                    // Here a workstation step happens only when more
                                                    // than one workstation comes back for the row.
                                                    if (elencopp.Count > 1)
                                                    {
                                                        listaPP = new ObservableCollection<Postazione>();
                                                        foreach (PostazionePrestazione prepos in elencopp)
                                                        {
                                                            if (prepos.Attivo)
                                                            {
                                                                var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                                                                Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                                                listaPP.Add(post);
                                                            }
                                                        }
                                                        if (listaPP.Count == 1)
                                                        {
                                                            prestazione.ID_PostazionePerRiga = listaPP[0].ID;
                                                            if (PrimaSceltaPostazione == 0)
                                                            {
                                                                PrimaSceltaPostazione = listaPP[0].ID;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            bool ChiediPerOgniRigaPostazioneTemp=false;
                                                            if (ChiediPerOgniRigaPostazione==false)
                                                            {
                                                                if(PrimaSceltaPostazione>0)
                                                                {
                                                                    if(listaPP.FirstOrDefault(s=>s.ID== PrimaSceltaPostazione)==null)
                                                                    {
                                                                        ChiediPerOgniRigaPostazioneTemp = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        ChiediPerOgniRigaPostazioneTemp = false;
                                                                        prestazione.ID_PostazionePerRiga = PrimaSceltaPostazione;
                                                                    }
                                                                }
                                                            }
                                                            if(ChiediPerOgniRigaPostazione || PrimaSceltaPostazione==0 || (ChiediPerOgniRigaPostazione==false && PrimaSceltaPostazione>0 && ChiediPerOgniRigaPostazioneTemp))
                                                            {
                                                                string[] popup = new string[listaPP.Count];
                                                                for (int i = 0; i < listaPP.Count; i++)
                                                                {
                                                                    popup[i] = listaPP[i].Descrizione;
                                                                }
                                                                string tempPrestazione = "";

                                                                if (ChiediPerOgniRigaPostazione)
                                                                {
                                                                    tempPrestazione = prestazione.Descrizione;
                                                                }
                                                                else
                                                                {
                                                                    tempPrestazione = prestazioneDaInserireDaRiga.Descrizione;
                                                                }
                                                                string actionResult = await UserDialogs.Instance.ActionSheetAsync(AppResources.ScegliLaPostazionePer + " " + tempPrestazione, AppResources.Annulla, null, null, popup);
                                                                if (actionResult == AppResources.Annulla)
                                                                {
                                                                    CicloInterrotto = true;
                                                                    // Leaves the rows loop; the flag keeps navigation
                                                                    // from happening.
                                                                    break;
                                                                }

                                                                var postazioneScelta = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);
                                                                if (postazioneScelta != null)
                                                                {
                                                                    prestazione.ID_PostazionePerRiga = postazioneScelta.ID;
                                                                    PrimaSceltaPostazione = postazioneScelta.ID;
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (id_prestazioneRiga < 0)
                                        {
                                            //ho trovato una riga negativa per generare una pausa
                                            ElencoPrestazioniScelteEOrdinate.Add(new Prestazione { Descrizione = AppResources.Pausa + " " + (id_prestazioneRiga * -1).ToString() + " min", ID = id_prestazioneRiga, NMinuti = (id_prestazioneRiga * -1) });
                                        }

                                    }
                                }

                            }
                        }
                    }
                    if (!CicloInterrotto)
                    {
                        //una volta ottenuto tutto l'elenco ordinato posso intervenire sugli ID_PostazionePerRiga perchè le righe della pausa ereditino la postazione sulla quale mettere la pausa.
                        for (int i = 0; i < ElencoPrestazioniScelteEOrdinate.Count; i++)
                        {
                            // Pauses have negative IDs and take the workstation of the next row,
                            // or of the previous one when last. Example: [A on 3, pause, B on 5]
                            // gives the pause 5; [A on 3, pause] gives it 3.
                            if (ElencoPrestazioniScelteEOrdinate[i].ID < 0)
                            {
                                if (i == (ElencoPrestazioniScelteEOrdinate.Count - 1))
                                {
                                    //non ho righe successive sono in fondo. prendo il comportamento dalla riga precedente
                                    ElencoPrestazioniScelteEOrdinate[i].ID_PostazionePerRiga = ElencoPrestazioniScelteEOrdinate[i - 1].ID_PostazionePerRiga;
                                }
                                else
                                {
                                    //prendo quello della riga successiva
                                    ElencoPrestazioniScelteEOrdinate[i].ID_PostazionePerRiga = ElencoPrestazioniScelteEOrdinate[i + 1].ID_PostazionePerRiga;
                                }
                            }
                        }

                        foreach (Prestazione preun in ElencoPrestazioniScelteEOrdinate)
                        {
                            int IDTemp = preun.ID;
                        }

                            // Sends the ordered list, the step list with the progress so far, and
                            // the workstation list from the last package or from the first pass.
                            NavigationParameters parameters = new NavigationParameters();
                        parameters.Add("Prestazioni", ElencoPrestazioniScelteEOrdinate);
                        parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                        parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                        parameters.Add("elencoPP", listaPP);
                        parameters.Add("step", ListaStepsDaVisualizzare);
                        parameters.Add("periodica", _periodica);
                       
                        await _navigationService.NavigateAsync("PrenotaData", parameters);
                    }
                }

                
            }
            else if ((ElencoPrestazioniScelte.Count) == 1)
            {
                // A single plain pick takes the same path as a tap without multi-selection;
                // VaiAlProssimoStep is not awaited.
                App.NStepPrenotazione = 0;

                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = ElencoPrestazioniScelte[0].Descrizione;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                App.NStepPrenotazione = App.NStepPrenotazione + 1;
                VaiAlProssimoStep();
            }
            else if ((ElencoPrestazioniScelte.Count) == 0)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Avviso, AppResources.AlmenoUnaPrestazionePerProseguire, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Returns the barber setting as the raw response text, which callers compare with "True".
        /// It is cached per barber for seven days, with the same offline and expiry rules as
        /// LeggiPrePos. Failed retries give null, which becomes "", and "" is neither cached nor
        /// equal to "True".
        /// </summary>
        private async Task<string> ChiediSceltaPostazioneBarbiere()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | ChiediSceltaPostazioneBarbiere");
            string cachekey = "ChiediSceltaPostazioneBarbiere|" + App.ID_Barbiere.ToString();
            string risultato = "";

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key: cachekey))
                {
                    return (Barrel.Current.Get<String>(key: cachekey));
                }
            }

            if (!Barrel.Current.IsExpired(key: cachekey))
            {
                if (Barrel.Current.Exists(key: cachekey))
                {
                    return (Barrel.Current.Get<String>(key: cachekey));
                }
            }


            //C'è bisogno di recuperarla
            risultato = (await Policy.Handle<System.Net.WebException>().Or<System.Net.Http.HttpRequestException>().Or<System.TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await ChiediSceltaPostazioneBarbiere2())).Result ?? "";
            
            if (!String.IsNullOrEmpty(risultato))
            {
                Barrel.Current.Add(key: cachekey, data: risultato, expireIn: new TimeSpan(7, 0, 0, 0));
            }
            return risultato;
        }
        /// <summary>
        /// Posts {"id": barber ID} to LeggiBarbiereSceltaPostazione and returns the response body
        /// text as read. Errors are caught only to lower IsWaiting and log, then thrown again for
        /// the retry policy.
        /// </summary>
        private async Task<string> ChiediSceltaPostazioneBarbiere2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | ChiediSceltaPostazioneBarbiere");
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functionapp.example/api/LeggiBarbiereSceltaPostazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    var dict = new Dictionary<string, string>();

                    dict.Add("id", App.ID_Barbiere.ToString());

                    var content = new StringContent(JsonConvert.SerializeObject(dict), Encoding.UTF8, "application/json");
                    var resp = await client.PostAsync(String.Format(url), content);
                    risultato = await resp.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Prenota | ChiediSceltaPostazioneBarbiere | KO");
                // Once the retry policy gives up the result is "", so callers see "not True".
                throw error;
            }
            return risultato;
        }

        /// <summary>
        /// Lets the helper refresh the slot length, then copies
        /// Helpers.Settings.NMinutiFasciaOraria into _nMinutiFasciaOraria. InitializeAsync calls it
        /// only for recurring bookings.
        /// </summary>
        private async Task LeggiNMinutiFasciaOraria()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotazionePeriodicaGiorno | LeggiNMinutiFasciaOraria");
           await LeggiInformazioniMancanti.LeggiNMinutiFasciaOraria();
            _nMinutiFasciaOraria = Helpers.Settings.NMinutiFasciaOraria;
        }

        /// <summary>
        /// Chooses the next page once the services are fixed. Non-recurring orders COQU, COQU2 and
        /// COQU4 go to their PrenotaQuando pages after loading workstations into
        /// App.ElencoPostazioni. Every other case checks the barber setting: when it is on, a
        /// single fitting workstation is fixed or a chooser opens; otherwise the flow goes straight
        /// to PrenotaData or PrenotazionePeriodicaGiorno. Steps are written at
        /// App.NStepPrenotazione, so callers set that index first.
        /// </summary>
        private async Task VaiAlProssimoStep()
        {
            if (App.OrdinePrenotazione == "COQU" && _periodica == false)
            {
                IsWaiting = true;
                // An existing App.ElencoPostazioni is emptied and refilled rather than replaced,
                // so every holder of that collection sees the new content.
                if (App.ElencoPostazioni != null)
                {
                    App.ElencoPostazioni.Clear();
                }
                else
                {
                    App.ElencoPostazioni = new ObservableCollection<Postazione>();
                }
                var tempElencoPostazioni1 = await LeggiPrePos();                
                if (tempElencoPostazioni1 != null)
                {
                    foreach (PostazionePrestazione prepos in tempElencoPostazioni1)
                    {
                        if (prepos.Attivo)
                        {
                            var tempDescrizione = prepos.Descrizione = (prepos.Descrizione ?? prepos.Postazione);
                            Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                            App.ElencoPostazioni.Add(post);
                        }
                    }
                }
                IsWaiting = false;
                // The loader is shown and a 200 ms delay passes before navigating; this method
                // does not call Hide.
                Show("un attimo...");
                await Task.Delay(200);

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                parameters.Add("step", ListaStepsDaVisualizzare);                
                
                await _navigationService.NavigateAsync("PrenotaQuando", parameters);
            }
            else if (App.OrdinePrenotazione == "COQU2" && _periodica == false)
            {
                IsWaiting = true;
                // COQU2 takes the workstation list built by the helper instead of the per-service
                // list from LeggiPrePos.
                App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();

                
                IsWaiting = false;
                Show("un attimo...");
                await Task.Delay(200);

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                parameters.Add("step", ListaStepsDaVisualizzare);
                await _navigationService.NavigateAsync("PrenotaQuando2", parameters);
            }
            else if (App.OrdinePrenotazione == "COQU4" && _periodica == false)
            {
                IsWaiting = true;
                App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                ObservableCollection<Postazione> listaPP = new ObservableCollection<Postazione>();
                //Controllo se il servizio ha una sola postazione
                var elencopp = await LeggiPrePos();
                if (elencopp != null)
                {
                    if (elencopp.Count > 0)
                    {
                        if ((elencopp.Count(n => n.Attivo == true) > 0))
                        {
                            foreach (PostazionePrestazione prepos in elencopp)
                            {
                                if (prepos.Attivo)
                                {
                                    if (prepos.Descrizione == null)
                                    {
                                        prepos.Descrizione = prepos.Postazione;
                                    }
                                    Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                    listaPP.Add(post);
                                }
                            }
                        }
                    }
                }
                IsWaiting = false;
                Show("un attimo...");
                await Task.Delay(200);

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                parameters.Add("step", ListaStepsDaVisualizzare);
                parameters.Add("elencoPP", listaPP);
                await _navigationService.NavigateAsync("PrenotaQuando4", parameters);
            }
            else
            {
                if (await ChiediSceltaPostazioneBarbiere() == "True")
                {
                    // A fifth step is added for the workstation choice; checking for exactly 4
                    // keeps it from being added twice when this runs again.
                    if (ListaStepsDaVisualizzare.Count == 4)
                    {
                        ListaStepsDaVisualizzare.Add(new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f});
                    }
                    ObservableCollection<Postazione> listaPP = new ObservableCollection<Postazione>();
                    //Controllo se il servizio ha una sola postazione
                    var elencopp = await LeggiPrePos();
                    if (elencopp != null)
                    {
                        // With more than one entry the active ones are collected: exactly one
                        // active is fixed at once, several lead to a chooser. A single entry
                        // overall is handled in the branch for one entry.
                        if (elencopp.Count > 1)
                        {
                            if ((elencopp.Count(n => n.Attivo == true) > 0))
                            {
                                foreach (PostazionePrestazione prepos in elencopp)
                                {
                                    if (prepos.Attivo)
                                    {
                                        if (prepos.Descrizione == null)
                                        {
                                            prepos.Descrizione = prepos.Postazione;
                                        }
                                        Postazione post = new Postazione { ID = prepos.ID_Postazione, Descrizione = prepos.Descrizione, Colore = prepos.Colore, ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black };
                                        listaPP.Add(post);
                                    }
                                }
                                // Only one active workstation: it fills the current step, becomes
                                // postazioneScelta and the chooser is skipped. "TornaA" is set to
                                // "Prenota".
                                if (listaPP.Count == 1)
                                {
                                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = listaPP[0].Descrizione;
                                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                                    App.NStepPrenotazione = App.NStepPrenotazione + 1;
                                    postazioneScelta = new Postazione();
                                    postazioneScelta.ID = listaPP[0].ID;
                                    postazioneScelta.Descrizione = listaPP[0].Descrizione;
                                    postazioneScelta.Colore = listaPP[0].Colore;

                                    NavigationParameters parameters = new NavigationParameters();
                                    parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                                    parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                                    parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                                    parameters.Add("Postazione", postazioneScelta);
                                    parameters.Add("TornaA", "Prenota");
                                    parameters.Add("step", ListaStepsDaVisualizzare);

                                    if (_periodica == true)
                                    {
                                        parameters.Add("Periodica", true);
                                        await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                                    }
                                    else
                                    {
                                        await _navigationService.NavigateAsync("PrenotaData", parameters);
                                    }
                                }
                                else
                                {
                                    // With CHCOQUOR, the workstation fixed earlier is matched by
                                    // description, so the current step shows it and
                                    // postazioneScelta is rebuilt from the list entry.
                                    if (App.OrdinePrenotazione == "CHCOQUOR")
                                    {
                                        foreach(Postazione postazione in listaPP)
                                        {
                                            if(postazione.Descrizione == postazioneScelta.Descrizione)
                                            {
                                                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = postazione.Descrizione;
                                                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                                                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                                                App.NStepPrenotazione = App.NStepPrenotazione + 1;
                                                postazioneScelta = new Postazione();
                                                postazioneScelta.ID = postazione.ID;
                                                postazioneScelta.Descrizione = postazione.Descrizione;
                                                postazioneScelta.Colore = postazione.Colore;
                                            }
                                        }
                                    }
                                    //devo mettere anche quella di default
                                    if (await LeggiInformazioniMancanti.LeggiQualsiasiInSceltaPostazioneBarbiere())
                                    {
                                        // When the barber allows any workstation, an entry with ID
                                        // 0, the QualsiasiMaiuscolo text and colour "FFFFFF" is
                                        // put first.
                                        listaPP.Insert(0, new Postazione { ID = 0, Descrizione = AppResources.QualsiasiMaiuscolo, Colore = "FFFFFF", ColoreDescrizione = Color.Black, ColoreBoxView = Color.Black });
                                    }

                                    NavigationParameters parameters = new NavigationParameters();
                                    parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                                    parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                                    parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                                    parameters.Add("TornaA", "Prenota");
                                    parameters.Add("step", ListaStepsDaVisualizzare);
                                    parameters.Add("Periodica", _periodica);
                                    parameters.Add("elencoPP", listaPP);

                                    // Routing by booking order: "", COCHQUOR and recurring COQU
                                    // open the workstation chooser, the photo version when the
                                    // barber setting says so. COQUCHOR goes to the date page or
                                    // the recurring day page. CHCOQUOR does the same and also
                                    // passes the fixed workstation.
                                    if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR" || (App.OrdinePrenotazione == "COQU" && _periodica == true))
                                    {
                                        parameters.Add("titolo", AppResources.ScegliSingolo);

                                        SceltaPostazioneConFoto = await LeggiInformazioniMancanti.LeggiSceltaPostazioneConFotoBarbiere();

                                        if (SceltaPostazioneConFoto)
                                        {
                                            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
                                            await _navigationService.NavigateAsync("PrenotaSceltaPostazioneConFoto", parameters);
                                        }
                                        else
                                        {
                                            parameters.Add("SceltaPostazione", true);
                                            await _navigationService.NavigateAsync("PrenotaSceltaPostazione", parameters);
                                        }
                                    }
                                    else if (App.OrdinePrenotazione == "COQUCHOR")
                                    {
                                        if (_periodica)
                                        {
                                            await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                                        }
                                        else
                                        {
                                            await _navigationService.NavigateAsync("PrenotaData", parameters);
                                        }
                                    }
                                    else if (App.OrdinePrenotazione == "CHCOQUOR")
                                    {
                                        if (postazioneScelta != null)
                                        {
                                            parameters.Add("Postazione", postazioneScelta);
                                        }
                                        if (_periodica)
                                        {
                                            await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                                        }
                                        else
                                        {
                                            await _navigationService.NavigateAsync("PrenotaData", parameters);
                                        }
                                    }
                                }
                            }
                        }
                        else if (elencopp.Count == 1)
                        {
                            // Exactly one entry: it is fixed without a prompt, using its
                            // Descrizione and ID_Postazione for the step and postazioneScelta.
                            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = elencopp[0].Descrizione;
                            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                            App.NStepPrenotazione = App.NStepPrenotazione + 1;
                            postazioneScelta = new Postazione();
                            postazioneScelta.ID = elencopp[0].ID_Postazione;
                            postazioneScelta.Descrizione = elencopp[0].Descrizione;
                            postazioneScelta.Colore = elencopp[0].Colore;

                            NavigationParameters parameters = new NavigationParameters();
                            parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                            parameters.Add("Postazione", postazioneScelta);
                            parameters.Add("TornaA", "Prenota");
                            parameters.Add("step", ListaStepsDaVisualizzare);

                            if (_periodica == true)
                            {
                                await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("PrenotaData", parameters);
                            }
                        }
                    }
                }
                else
                {
                    //elimino il quinto step se è stato aggiunto
                    if (ListaStepsDaVisualizzare.Count != 4)
                    {
                        // Removes the fifth step that an earlier run added, so the bar shows four
                        // steps when the barber does not let clients choose a workstation.
                        ListaStepsDaVisualizzare.RemoveAt(4);
                    }

                    NavigationParameters parameters = new NavigationParameters();
                    parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                    parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                    parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                    parameters.Add("TornaA", "Prenota");
                    parameters.Add("step", ListaStepsDaVisualizzare);
                    // postazioneScelta starts as an empty Postazione, so it is passed unless the
                    // "Postazione" parameter set it to null.
                    if (postazioneScelta != null)
                    {
                        parameters.Add("Postazione", postazioneScelta);
                    }
                    if (_periodica == true)
                    {
                        await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("PrenotaData", parameters);
                    }
                }
            }
        }

        #endregion

        #region Interface impl.
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Without "ID_ClienteCheStaPrenotando" the page navigates straight back. Otherwise it
        /// reads the client name, Periodica and Postazione and resets step 0, except for CHCOQUOR,
        /// where step 0 keeps its content. It then builds the list and refreshes
        /// App.OrdinePrenotazione. If "id_prestazione" was passed and booking is allowed, it
        /// selects that service in code. It ends by hiding the loader.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey(key: "ID_ClienteCheStaPrenotando") == true)
            {
                // The cast requires the parameter to be a boxed int; any other type throws
                // InvalidCastException.
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
                if (parameters.ContainsKey(key: "Nome_ClienteCheStaPrenotando") == true)
                {
                    try
                    {
                        // Any exception while reading the name, such as a null value, falls back
                        // to App.NomeCliente.
                        _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
                    }
                    catch (Exception err)
                    {
                        _Nome_ClienteCheStaPrenotando = App.NomeCliente;
                    }
                }
                if (parameters.ContainsKey(key: "Periodica") == true)
                {
                    _periodica = (bool)parameters["Periodica"];
                }
                // The slot length is read only for recurring bookings.
                if (_periodica == true)
                {
                    await LeggiNMinutiFasciaOraria();
                }
                if (parameters.ContainsKey(key: "Postazione") == true)
                {
                    postazioneScelta = (Postazione)parameters["Postazione"];
                }
                // _multiSelezione still holds any value from an earlier CreateList on this
                // instance; on the first initialization it is false, so the selection is cleared.
                if (_multiSelezione==false)
                {
                    ElencoPrestazioniScelte.Clear();
                }
                // Step 0 is reset to an empty, active step for every order except CHCOQUOR, and
                // the step index goes back to 0.
                if (App.OrdinePrenotazione != "CHCOQUOR")
                {
                    App.NStepPrenotazione = 0;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                }

               // CreateList runs with the App.OrdinePrenotazione value from before the refresh
               // that follows it.
               await CreateList();
               App.OrdinePrenotazione = await LeggiInformazioniMancanti.LeggiOrdinePrenotazione();
               
                if (parameters.ContainsKey(key: "id_prestazione") == true)
                {
                    IsWaiting = true;
                    var _PossoPrenotare = await LeggiInformazioniMancanti.PossoPrenotare();
                    IsWaiting = false;
                    if (_PossoPrenotare)
                    {
                        int _tempID_Prestazione = 0;
                        _tempID_Prestazione = (int)parameters["id_prestazione"];
                        // The service is searched in ListaDaVisualizzare, so in a recurring
                        // booking a package ID finds nothing, because packages were filtered out.
                        Prestazione _prestazioneScelta = ListaDaVisualizzare.FirstOrDefault(x => x.ID == _tempID_Prestazione);
                        if (_prestazioneScelta != null)
                        {
                            // SceltaEffettuata is async void, so Hide runs without waiting for it.
                            SceltaEffettuata(_prestazioneScelta);
                        }
                    }
                }
                this.Hide();
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }
        #endregion     

        #region interfaccia singleton
        /// <summary>
        /// The title argument is not forwarded; the platform loader always receives an empty
        /// string. Show and Hide resolve ILoaderInterface from DependencyService on each call.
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
