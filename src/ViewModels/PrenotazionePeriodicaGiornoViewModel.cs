/*
 * Drives the step of a periodic booking where the user picks a repeat interval of one to four
 * weeks and a weekday, then hands everything gathered so far to the time-of-day page.
 * OnNavigatedTo takes the booking state from navigation parameters and highlights the current
 * entry of the shared step list, which App.NStepPrenotazione indexes. It then loads the weekly
 * hours through ChiediOrari, which prefers the MonkeyCache copy and otherwise posts to a web
 * function under a Polly retry policy, and reads the slot length after that. LeggiOrari turns
 * those hours into one Giorno per open weekday. Tapping an interval runs DoFrequenza; tapping a
 * day runs SceltaEffettuata, which stores the day's hours and calls GoNext to label the step,
 * advance the index and navigate on, while GoBack rewinds the same index and step styling before
 * returning.
 */
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using MonkeyCache.FileStore;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Prism;
using Prism.Mvvm;
using Prism.Services;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace ObneLin.ViewModels
{ 
    /// <summary>
    /// Holds the booking state passed from page to page. Fields filled from navigation parameters
    /// in OnNavigatedTo are sent on again by GoNext and GoBack, so a key dropped from either
    /// dictionary is lost for the pages that follow.
    /// </summary>
    public class PrenotazionePeriodicaGiornoViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        private DelegateCommand<Frequenza> _selFrequenza;
        /// <summary>
        /// Built on first read and kept in _selFrequenza, so the view binds to the same command
        /// instance each time.
        /// </summary>
        public DelegateCommand<Frequenza> FrequenzaCommand => _selFrequenza ?? (_selFrequenza = new DelegateCommand<Frequenza>(DoFrequenza));

        /// <summary>
        /// Unlike the other commands, a new DelegateCommand is created on every read of this
        /// property.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        private DelegateCommand<Giorno> _selItemCommand;
        /// <summary>
        /// Built once like FrequenzaCommand; each execution ends in navigation through GoNext.
        /// </summary>
        public DelegateCommand<Giorno> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Giorno>(SceltaEffettuata));

        private bool _iswaiting;
        /// <summary>
        /// Starts as an empty object and is replaced in LeggiOrari by the ChiediOrari result, which
        /// is null after a failed fetch.
        /// </summary>
        BarbiereOrari impostazioni = new BarbiereOrari();
        /// <summary>
        /// Each of these weekday flags is set and read only in LeggiOrari, where it decides whether
        /// that day gets a Giorno entry.
        /// </summary>
        private bool _isVisibleLunedi;
        private bool _isVisibleMartedi;
        private bool _isVisibleMercoledi;
        private bool _isVisibleGiovedi;
        private bool _isVisibleVenerdi;
        private bool _isVisibleSabato;
        private bool _isVisibleDomenica;
        private bool isWorkingSegmentChanged;
        private bool _periodica;
        private bool _sceltaPostazioneConFoto;

        /// <summary>
        /// Read from the parameters with an int cast and passed on in both directions.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;

        /// <summary>
        /// Slot length in minutes, copied from Settings in LeggiNMinutiFasciaOraria. It holds 0
        /// until that call completes, and GoNext sends whatever value it holds at the time.
        /// </summary>
        private int _nMinutiFasciaOraria;
        /// <summary>
        /// Interval in days: 7, 14, 21 or 28 from the entries, 0 when a description does not parse,
        /// or the int received as Frequenza.
        /// </summary>
        private int frequenza;

        /// <summary>
        /// Replaced by the Prestazioni parameter; a missing or empty list sends the user back in
        /// OnNavigatedTo.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        /// <summary>
        /// Starts as an empty collection, so GoNext and GoBack pass it on unless a null was
        /// received for elencoPP.
        /// </summary>
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();

        private string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// Upper-cased first three letters of the chosen day's description, set by
        /// SceltaEffettuata; a description of "Friday" would give "FRI".
        /// </summary>
        private string _Giorno;

        private string _selectedSegment;
        /// <summary>
        /// Hours of the chosen day, copied from its Giorno and passed to the next page.
        /// </summary>
        private TimeSpan _MattinaInizio;
        private TimeSpan _MattinaFine;
        private TimeSpan _PomeriggioInizio;
        private TimeSpan _PomeriggioFine;

        /// <summary>
        /// Station received from the previous page; whether it is set, together with
        /// _sceltaPostazioneConFoto, decides how far GoBack rewinds the steps.
        /// </summary>
        private Postazione _postazione;

        /// <summary>
        /// Step list shared by reference with the other booking pages. Entries are reached through
        /// App.NStepPrenotazione, so that index must stay within the collection.
        /// </summary>
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private ObservableCollection<Giorno> _listaGiorniDaVisualizzare;
        /// <summary>
        /// Entry currently highlighted; DoFrequenza reverts its colors before highlighting the
        /// tapped one.
        /// </summary>
        Frequenza FrequenzaSelezionata;
        private ObservableCollection<Frequenza> _listaFrequenze;

        public ObservableCollection<Frequenza> ListaFrequenze
        {
            get { return _listaFrequenze; }
            set
            {
                SetProperty(ref _listaFrequenze, value);
            }
        }
        public ObservableCollection<Giorno> ListaGiorniDaVisualizzare
        {
            get { return _listaGiorniDaVisualizzare; }
            set
            {
                SetProperty(ref _listaGiorniDaVisualizzare, value);
            }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }
        /// <summary>
        /// Holds, as a string, the list position of the interval received in OnNavigatedTo: 7 gives
        /// "0", 28 gives "3".
        /// </summary>
        public string SelectedSegment
        {
            get => _selectedSegment;
            set => SetProperty(ref _selectedSegment, value);
        }
        /// <summary>
        /// Set by ChiediOrari2 for the length of each HTTP attempt, so it turns on and off once per
        /// retry.
        /// </summary>
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }
        /// <summary>
        /// Prism injects the navigation service. The constructor only prepares the lists; data
        /// arrives later in OnNavigatedTo.
        /// </summary>
        public PrenotazionePeriodicaGiornoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            isWorkingSegmentChanged = false;

            ListaGiorniDaVisualizzare = new ObservableCollection<Giorno>();
            // The four choices are repeat intervals of 7, 14, 21 and 28 days, one to four weeks.
            // The first starts selected, with the same colors and days DoFrequenza applies.
            ListaFrequenze = new ObservableCollection<Frequenza>
            {
                new Frequenza{descrizione="7",ColoreSfera=Xamarin.Forms.Color.Transparent,ColorePeriodo=Xamarin.Forms.Color.Black,IsActive=false,Opacity=0.5F},
                new Frequenza{descrizione="14",ColoreSfera=Xamarin.Forms.Color.Transparent,ColorePeriodo=Xamarin.Forms.Color.Black,IsActive=false,Opacity=0.5F},
                new Frequenza{descrizione="21",ColoreSfera=Xamarin.Forms.Color.Transparent,ColorePeriodo=Xamarin.Forms.Color.Black,IsActive=false,Opacity=0.5F},
                new Frequenza{descrizione="28",ColoreSfera=Xamarin.Forms.Color.Transparent,ColorePeriodo=Xamarin.Forms.Color.Black,IsActive=false,Opacity=0.5F}
            };
            // Same highlight as DoFrequenza applies. TryParse of "7" sets frequenza to 7, so a day
            // picked without touching the intervals repeats weekly.
            FrequenzaSelezionata = ListaFrequenze[0];
            FrequenzaSelezionata.ColoreSfera = Xamarin.Forms.Color.FromHex("7BAE79");
            FrequenzaSelezionata.ColorePeriodo = Xamarin.Forms.Color.FromHex("7BAE79");
            FrequenzaSelezionata.IsActive = true;
            int.TryParse(FrequenzaSelezionata.descrizione, out frequenza);

           
        }

        /// <summary>
        /// Moves the highlight from the previous entry to the tapped one. The tapped entry's
        /// description alone sets frequenza; a text that does not parse gives 0, which GoNext
        /// labels as seven days but passes on as 0.
        /// </summary>
        private async void DoFrequenza(Frequenza paramData)
        {
            Analytics.TrackEvent("Statistiche | SegmentTopChanged");

            FrequenzaSelezionata.ColorePeriodo = Xamarin.Forms.Color.Black;
            FrequenzaSelezionata.ColoreSfera = Xamarin.Forms.Color.Transparent;
            FrequenzaSelezionata.IsActive = false;
            FrequenzaSelezionata = paramData;
            paramData.ColoreSfera = Xamarin.Forms.Color.FromHex("7BAE79");
            paramData.ColorePeriodo = Xamarin.Forms.Color.FromHex("7BAE79");
            paramData.IsActive = true;
            int n;
            int.TryParse(paramData.descrizione, out n);
            frequenza = n;

        }
        /// <summary>
        /// Undoes this page's step styling before returning. With App.NStepPrenotazione at 3 on
        /// entry, steps 3 and 2 are reset to black at half opacity. The index then stays at 2 if no
        /// station was received, making step 2 the active primary-colored one, or drops to 1 if a
        /// station was received without the photo choice, making step 1 active. With a station and
        /// the photo choice it stays at 2 and no step is made active.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Xamarin.Forms.Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";

            App.NStepPrenotazione = App.NStepPrenotazione - 1;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Xamarin.Forms.Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";

            // Client, services, step list and Periodica flag go back with the return navigation.
            var navigationParams = new NavigationParameters();
            navigationParams.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            navigationParams.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            navigationParams.Add("Prestazioni", ElencoPrestazioni);
            navigationParams.Add("Periodica", true);
            navigationParams.Add("step", ListaStepsDaVisualizzare);
            if (_postazione != null && _sceltaPostazioneConFoto == false)
            {
                navigationParams.Add("Postazione", _postazione);
                App.NStepPrenotazione = App.NStepPrenotazione - 1;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            }
            if (_postazione == null)
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            }
            // elencoPP starts non-null, so this branch runs unless a null was received.
            if (elencoPP != null)
            {
                navigationParams.Add("Periodica", true);
                navigationParams.Add("elencoPP", elencoPP);
            }
            // The navigation task is not awaited, so GoBack returns before the page changes.
            _navigationService.GoBackAsync(navigationParams);


        }
        /// <summary>
        /// Called from SceltaEffettuata once the day's fields are set; it labels the current step,
        /// advances App.NStepPrenotazione and opens the time page.
        /// </summary>
        public void GoNext()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | GoNext");

            String freq = "";
            // Case 0 covers a description that does not parse, which gets the 7-day label. A
            // value outside 0, 7, 14, 21 and 28 leaves the label empty.
            switch (frequenza)
            {
                case 0:
                case 7:
                    freq = AppResources.Settegg;
                    break;
                case 14:
                    freq = AppResources.Quattordicigg;
                    break;
                case 21:
                    freq = AppResources.Ventunogg;
                    break;
                case 28:
                    freq = AppResources.Ventottogg;
                    break;
            }

            // For a 14-day interval on a day stored as "FRI" the step reads the Quattordicigg
            // text, a space, then FRI. The index moves forward only after writing, so the label
            // lands on this page's step.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = freq + " " + _Giorno;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            App.NStepPrenotazione = App.NStepPrenotazione + 1;


            // Carries what the next page needs to offer times: the chosen day and its hours, the
            // slot length, the interval and the shared steps.
            var navigationParams = new NavigationParameters();
            navigationParams.Add("Prestazioni", ElencoPrestazioni);
            navigationParams.Add("Giorno", _Giorno);
            navigationParams.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            navigationParams.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            navigationParams.Add("MattinaInizio", _MattinaInizio);
            navigationParams.Add("MattinaFine", _MattinaFine);
            navigationParams.Add("PomeriggioInizio", _PomeriggioInizio);
            navigationParams.Add("PomeriggioFine", _PomeriggioFine);
            navigationParams.Add("NMinutiFasciaOraria", _nMinutiFasciaOraria);
            navigationParams.Add("Frequenza", frequenza);
            navigationParams.Add("step", ListaStepsDaVisualizzare);

            // Station and elencoPP are added only when present, so the next page can receive them
            // missing.
            if (_postazione != null)
            {
                navigationParams.Add("Postazione", _postazione);
            }
            if (elencoPP != null)
            {
                navigationParams.Add("elencoPP", elencoPP);
            }
            _navigationService.NavigateAsync("PrenotazionePeriodicaOra", navigationParams);
        }
        /// <summary>
        /// Runs when a day is tapped. paramData is a Giorno built in LeggiOrari, and its
        /// Descrizione needs at least three characters for Substring.
        /// </summary>
        public void SceltaEffettuata(Giorno paramData)
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | Lunedi");

            _Giorno = paramData.Descrizione.ToUpper().Substring(0, 3);
            _MattinaInizio = paramData.MattinaInizio;
            _MattinaFine = paramData.MattinaFine;
            _PomeriggioInizio = paramData.PomeriggioInizio;
            _PomeriggioFine = paramData.PomeriggioFine;
            GoNext();
        }
        /// <summary>
        /// The helper call is awaited before Settings.NMinutiFasciaOraria is copied, so the field
        /// takes the value as it stands after that call.
        /// </summary>
        private async Task LeggiNMinutiFasciaOraria()
        {
             Analytics.TrackEvent("PrenotazionePeriodicaGiorno | LeggiNMinutiFasciaOraria");

                await  LeggiInformazioniMancanti.LeggiNMinutiFasciaOraria();
                _nMinutiFasciaOraria = Settings.NMinutiFasciaOraria;
        }
        /// <summary>
        /// Fills ListaGiorniDaVisualizzare in weekday order, Monday to Sunday, from the cached or
        /// fetched hours. A day appears if its morning start, or failing that its afternoon start,
        /// parses to a time with Hours above 0: "09:00" has Hours 9 and shows the day, while an
        /// empty, unparsable or "00:00" value gives Hours 0 and the check moves on. A start of
        /// "00:30" also has Hours 0.
        /// </summary>
        private async Task LeggiOrari()
        {

            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | LeggiOrari");

            this.impostazioni = await ChiediOrari();

            // A null result here comes after an alert has already been shown; the
            // screen then steps back instead of showing an empty day list.
            if (impostazioni != null)
            {
                // TryParse leaves ts at zero when the text does not parse, so a missing value
                // counts as closed.
                this._isVisibleLunedi = false;
                TimeSpan ts;
                TimeSpan.TryParse(impostazioni.LunMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleLunedi = true;
                if (this._isVisibleLunedi == false)
                {
                    TimeSpan.TryParse(impostazioni.LunPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleLunedi = true;
                }
                // The entry uses TimeSpan.Parse on all four strings, so for a shown day each must
                // parse, including the half of the day that is closed; otherwise a FormatException
                // ends LeggiOrari.
                if (this._isVisibleLunedi == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Lunedi,
                        MattinaInizio = TimeSpan.Parse(impostazioni.LunMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.LunMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.LunPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.LunPomeriggioFine),
                    });

                // Same check and entry as Monday with the Tuesday fields; each remaining day
                // repeats it with its own fields.
                this._isVisibleMartedi = false;
                TimeSpan.TryParse(impostazioni.MarMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleMartedi = true;
                if (this._isVisibleMartedi == false)
                {
                    TimeSpan.TryParse(impostazioni.MarPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleMartedi = true;
                }
                if (this._isVisibleMartedi == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Martedi,
                        MattinaInizio = TimeSpan.Parse(impostazioni.MarMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.MarMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.MarPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.MarPomeriggioFine)
                    });


                this._isVisibleMercoledi = false;
                TimeSpan.TryParse(impostazioni.MerMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleMercoledi = true;
                if (this._isVisibleMercoledi == false)
                {
                    TimeSpan.TryParse(impostazioni.MerPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleMercoledi = true;
                }
                if (this._isVisibleMercoledi == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Mercoledi,
                        MattinaInizio = TimeSpan.Parse(impostazioni.MerMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.MerMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.MerPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.MerPomeriggioFine)
                    });

                this._isVisibleGiovedi = false;
                TimeSpan.TryParse(impostazioni.GioMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleGiovedi = true;
                if (this._isVisibleGiovedi == false)
                {
                    TimeSpan.TryParse(impostazioni.GioPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleGiovedi = true;
                }
                if (this._isVisibleGiovedi == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Giovedi,
                        MattinaInizio = TimeSpan.Parse(impostazioni.GioMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.GioMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.GioPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.GioPomeriggioFine),
                    });

                this._isVisibleVenerdi = false;
                TimeSpan.TryParse(impostazioni.VenMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleVenerdi = true;
                if (this._isVisibleVenerdi == false)
                {
                    TimeSpan.TryParse(impostazioni.VenPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleVenerdi = true;
                }
                if (this._isVisibleVenerdi == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Venerdi,
                        MattinaInizio = TimeSpan.Parse(impostazioni.VenMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.VenMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.VenPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.VenPomeriggioFine),
                    });

                this._isVisibleSabato = false;
                TimeSpan.TryParse(impostazioni.SabMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleSabato = true;
                if (this._isVisibleSabato == false)
                {
                    TimeSpan.TryParse(impostazioni.SabPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleSabato = true;
                }
                if (this._isVisibleSabato == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Sabato,
                        MattinaInizio = TimeSpan.Parse(impostazioni.SabMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.SabMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.SabPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.SabPomeriggioFine)
                    });

                this._isVisibleDomenica = false;
                TimeSpan.TryParse(impostazioni.DomMattinaInizio, out ts);
                if (ts.Hours > 0)
                    this._isVisibleDomenica = true;
                if (this._isVisibleDomenica == false)
                {
                    TimeSpan.TryParse(impostazioni.DomPomeriggioInizio, out ts);
                    if (ts.Hours > 0)
                        this._isVisibleDomenica = true;
                }
                if (this._isVisibleDomenica == true)
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = AppResources.Domenica,
                        MattinaInizio = TimeSpan.Parse(impostazioni.DomMattinaInizio),
                        MattinaFine = TimeSpan.Parse(impostazioni.DomMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(impostazioni.DomPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(impostazioni.DomPomeriggioFine),
                    });

            }
            else
            {
                // Rewinds the steps and returns to the previous page, as when the user taps back.
                GoBack();
            }
        }

        /// <summary>
        /// Returns the barber's weekly hours, preferring the cache entry for App.ID_Barbiere.
        /// Offline, a cached copy is returned even past its expiry; online, a copy is used only
        /// while unexpired. Otherwise it requests fresh data, and a non-null result is cached for
        /// seven days.
        /// </summary>
        public async Task<BarbiereOrari> ChiediOrari()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | ChiediOrari");

            // With App.ID_Barbiere 12 the key is BarbiereOrari|12, so each barber has a separate
            // cache entry.
            string key = "BarbiereOrari|" + App.ID_Barbiere.ToString();
            BarbiereOrari model = new BarbiereOrari();
            // Offline with no cached copy, control continues to the request below.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key))
                    return Barrel.Current.Get<BarbiereOrari>(key);
            }

            if (!(Barrel.Current.IsExpired(key)))
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<BarbiereOrari>(key);

                }
            }

            // Up to 5 retries after the first attempt, waiting 2^n seconds before retry n: 2, 4,
            // 8, 16 and 32 seconds, about a minute in total. Only WebException,
            // HttpRequestException and TimeoutException trigger a retry; ChiediOrari2 throws its
            // failures to this policy, and once it gives up the alert is shown here and the result
            // is null.
            var res = await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(
                    5, // quante volte
                    (retryAttempt) => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await ChiediOrari2());
            // ExecuteAndCaptureAsync reports failures in the result instead of throwing. An
            // exception outside the three handled types ends the attempts at once, without
            // retries, and is reported the same way.
            if (res.Outcome == OutcomeType.Failure)
                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.LetturaImpostazioni, AppResources.AssociaClienteMsg, AppResources.AlertOK);
            // On failure Result is null, so the caller receives null after the alert.
            model = res.Result;

            // A null result, from failure or from a body that deserializes to null, is not cached,
            // so the next call tries the network again.
            if (model != null)
            {
                Barrel.Current.Add(key, data: model, expireIn: TimeSpan.FromDays(7));
            }

            return model;

        }
        /// <summary>
        /// Performs one HTTP attempt for the retry policy in ChiediOrari. The body is a JSON object
        /// holding the barber id as a string, for id 12 {"id":"12"}, and the function key header
        /// comes from LeggiInformazioniMancanti.RecuperaKey for the same URL.
        /// </summary>
        private async Task<BarbiereOrari> ChiediOrari2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | ChiediOrari2");

            this.IsWaiting = true;
            String risultato = "";
            Exception error = null;
            try
            {
                // Any failure, including a failure to get the key, is caught below and thrown to
                // the retry policy, which gives a null result after an alert once it gives up.
                using (var client = new HttpClient())
                {
                    var url = "https://booking-functions.example/api/LeggiBarbiereOrari";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var it = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()}
                    };

                    var cont = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(it), System.Text.Encoding.UTF8, "application/json");
                    var resp = await client.PostAsync(url, cont);
                    // The body is read before EnsureSuccessStatusCode, which throws
                    // HttpRequestException on a non-success status, so a 500 response is retried
                    // by the policy; risultato is set only after the check passes.
                    string s = await resp.Content.ReadAsStringAsync();
                    resp.EnsureSuccessStatusCode();
                    risultato = s;
                }

            }
            catch (Exception ex)
            {
                error = ex;
            }

            // IsWaiting is cleared before either throwing or returning, since every exception from
            // the request is caught above.
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaGiorno | ChiediOrari2 | KO");
                // Throwing lets the policy see the exception type and decide whether to retry.
                throw error;
            }
            else
            {
                // The response body is deserialized only after a success status.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<BarbiereOrari>(risultato);
            }

        }



        /// <summary>
        /// Nothing is stored on leaving; GoNext and GoBack pass the state on as navigation
        /// parameters.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Reads the booking state, then loads hours and slot length in that order. The day list is
        /// cleared first, so coming back to this page does not duplicate days. The GoBackAsync
        /// calls for missing services or client do not leave the method: execution continues with
        /// the step styling and loading below.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {

            ListaGiorniDaVisualizzare.Clear();
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                _sceltaPostazioneConFoto = parameters.GetValue<bool>("SceltaPostazioneConFoto");
            }
            if (parameters.ContainsKey("Periodica"))
            {
                _periodica = parameters.GetValue<bool>("Periodica");
            }
            if (parameters.ContainsKey("elencoPP"))
            {
                // These casts need the sender to have stored these exact types; any other type
                // throws InvalidCastException.
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Postazione)parameters["Postazione"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];

                // An empty services list also sends the user back; that navigation is not awaited.
                if (ElencoPrestazioni.Count == 0)
                {
                    _navigationService.GoBackAsync();
                }
            }
            else
            {
                _navigationService.GoBackAsync();
            }


            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                this._ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                this._Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Frequenza"))
            {
                // Only 7, 14, 21 and 28 change SelectedSegment; any other value leaves it as it
                // was, while frequenza still takes the received value.
                frequenza = (int)parameters["Frequenza"];
                switch (frequenza)
                {
                    case 7:
                        SelectedSegment = "0";
                        break;
                    case 14:
                        SelectedSegment = "1";
                        break;
                    case 21:
                        SelectedSegment = "2";
                        break;
                    case 28:
                        SelectedSegment = "3";
                        break;
                }

            }
            else
            {
                SelectedSegment = "0";
            }
            // Marks this page's step in primary color at half opacity with no text; GoNext later
            // fills the text and raises it to full opacity.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            // LeggiOrari is awaited first, so the slot length is read after the days are listed,
            // or after GoBack when the hours could not be loaded.
            await LeggiOrari();
            await LeggiNMinutiFasciaOraria();

        }
    }
}
