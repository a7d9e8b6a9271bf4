/*
 * Runs the booking step where the user picks a start time for a chosen day and list of services.
 * InitializeAsync reads the navigation parameters and loads free slots, with one server query or,
 * when the first service has a per-row station, by chaining per-service queries into back-to-back
 * packages. It then joins a chat channel for the barber and day. DoRileggi reloads the slots on NP
 * or CP chat messages from others and each time an optional countdown ends. GoBack, Chips and
 * GoSeSiLibera stop both stopwatches, ending both device timers, then navigate on with the booking
 * data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using TheChat.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObneLin.Views;
using Microsoft.AppCenter.Analytics;
using TheChat.Messages;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the incoming navigation parameters; Show and Hide, the
    /// ILoaderInterface members, forward to the platform loader registered in DependencyService.
    /// </summary>
    public class PrenotaOraViewModel : ChildBaseViewModel, IInitializeAsync, ILoaderInterface
    {
        private INavigationService _navigationService;
        /// <summary>
        /// Static, so every instance of this view model shares it. It gates the one-second
        /// connection timer: StartTimer starts a timer only while it is stopped, and SignalRExit
        /// stops it, so the running timer returns false on its next tick.
        /// </summary>
        private static Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Expression-bodied, so each read builds a new DelegateCommand, unlike FasciaGiornoCommand
        /// and ChipsCommand, which are created once and kept in their backing fields.
        /// </summary>
        public DelegateCommand RileggiCommand => new DelegateCommand(DoRileggi);
        private DelegateCommand<FasciaGiorno> _selFasciaGiorno;
        public DelegateCommand<FasciaGiorno> FasciaGiornoCommand => _selFasciaGiorno ?? (_selFasciaGiorno = new DelegateCommand<FasciaGiorno>(DoFasciaGiorno));

        private bool _isVisibleClockBlack;
        private bool _timerIsActive;
        private bool _sceltaPostazioneConFoto;
        private bool _iswaiting;
        private bool _isEmptyList;
        private bool _isVisibleSeSiLibera;
        private bool _isVisibleFasceGiorno;
        private bool _isVisibleRileggi;
        private bool _isVisibleList;
       
        public DelegateCommand SeSiLiberaCommand => new DelegateCommand(GoSeSiLibera);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        /// <summary>
        /// Toggled every connection tick from the parity of the elapsed seconds, so the connection
        /// indicator blinks once per second.
        /// </summary>
        private bool isVisibleConnessioneSignalR;
        public bool IsVisibleConnessioneSignalR
        {
            get { return isVisibleConnessioneSignalR; }
            set { SetProperty(ref isVisibleConnessioneSignalR, value); }
        }

        /// <summary>
        /// Set by LeggiStatoConnessione from the connection state code: green, red, yellow or
        /// orange.
        /// </summary>
        private Xamarin.Forms.Color connessioneSignalRColor;
        public Xamarin.Forms.Color ConnessioneSignalRColor
        {
            get { return connessioneSignalRColor; }
            set { SetProperty(ref connessioneSignalRColor, value); }
        }

        /// <summary>
        /// Countdown length in seconds read from the barber setting; zero turns the automatic
        /// refresh off.
        /// </summary>
        private int _timerValue;
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }

        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set { SetProperty(ref _timerIsActive, value); }
        }

        /// <summary>
        /// Starts transparent, turns white when the countdown starts, red in the last five seconds
        /// and white again when it restarts.
        /// </summary>
        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set { SetProperty(ref _timerTextColor, value); }
        }
        /// <summary>
        /// Black while more than five seconds remain, white afterwards.
        /// </summary>
        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set { SetProperty(ref _coloreTestoTimer, value); }
        }
        /// <summary>
        /// Seconds left before the next automatic reload, recomputed by StartTimerRefresh on every
        /// 100 ms tick.
        /// </summary>
        public int Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }
        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set { SetProperty(ref _isVisibleClockBlack, value); }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public bool IsVisibleList
        {
            get { return _isVisibleList; }
            set { SetProperty(ref _isVisibleList, value); }
        }
        public bool IsVisibleRileggi
        {
            get { return _isVisibleRileggi; }
            set { SetProperty(ref _isVisibleRileggi, value); }
        }
        public bool IsVisibleFasceGiorno
        {
            get { return _isVisibleFasceGiorno; }
            set { SetProperty(ref _isVisibleFasceGiorno, value); }
        }
        public ObservableCollection<FasciaGiorno> ListaFasceGiorno
        {
            get { return _listaFasceGiorno; }
            set { SetProperty(ref _listaFasceGiorno, value); }
        }
        public bool IsVisibleSeSiLibera
        {
            get { return _isVisibleSeSiLibera; }
            set { SetProperty(ref _isVisibleSeSiLibera, value); }
        }
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        public ObservableCollection<FasciaConNPostazioni> ListaDisponibili
        {
            get { return _listaDisponibili; }
            set { SetProperty(ref _listaDisponibili, value); }
        }

        /// <summary>
        /// The full slot list from the last load; ListaDisponibili is built from it, either as a
        /// copy or as the subset that Filtra selects.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
        /// <summary>
        /// Services being booked, in order. Index 0 decides which loading path DoRileggi and
        /// InitializeAsync take, so the list must not be empty; InitializeAsync goes back when it
        /// is.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        private Color _timerTextColor;
        private Color _coloreTestoTimer;
        private Stopwatch _stopwatchRefresh;
        /// <summary>
        /// The chosen day. It goes into every slot request, the cache keys and the chat channel
        /// name.
        /// </summary>
        private DateTime Data;
        private string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// Every cache key LeggiFasceDisponibiliPacchetto1 has touched, so Chips can empty those
        /// entries once a slot is chosen.
        /// </summary>
        private List<string> _elencoKeyPacchettoDaCancellare = new List<string>();
        private ObservableCollection<FasciaConNPostazioni> _listaDisponibili;
        /// <summary>
        /// Busy slots that are not also free; stays null until ChiediFasceOccupate has run once.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listaOccupate;
        /// <summary>
        /// Opening-hour bounds parsed in InitializeAsync; the busy-slot request sends them only
        /// when both are above zero.
        /// </summary>
        private int orarioMin;
        private int orarioMax;
        private DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        /// <summary>
        /// Optional station passed in from the previous step; when set it narrows the slot requests
        /// and is forwarded to the next screen.
        /// </summary>
        private Postazione postazioneScelta;
        private int _time;
        private ObservableCollection<FasciaGiorno> _listaFasceGiorno;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Countdown length copied from _timerValue when the timer is active.
        /// </summary>
        private int _nSeconds;
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// The day band shown as selected; Filtra resets its colours before moving the selection,
        /// so it must have been set when the bands were built.
        /// </summary>
        private FasciaGiorno FasciaSelezionata;
        /// <summary>
        /// Static, so each new instance replaces the service the previous one used.
        /// </summary>
        private static ChatService service;

        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));
        /// <summary>
        /// Each construction creates a new chat service in the shared field, subscribes this
        /// instance to its messages and starts the connection timer if the shared stopwatch is not
        /// already running.
        /// </summary>
        public PrenotaOraViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            TimerTextColor = Color.Transparent;
            ColoreTestoTimer = Color.Black;
            IsVisibleFasceGiorno = false;
            ListaFasceGiorno = new ObservableCollection<FasciaGiorno>();
            service = new ChatService();
            service.OnReceivedMessage += Service_OnReceivedMessage;
            
         
            StartTimer();
        }

        /// <summary>
        /// Starts the shared stopwatch and a device timer that checks the connection each second.
        /// Xamarin keeps calling the callback while it returns true, so stopping the stopwatch ends
        /// the timer on the next tick.
        /// </summary>
        private void StartTimer()
        {
           
                if (!_stopwatch.IsRunning)
                {
                    _stopwatch.Start();

                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                    {
                        LeggiStatoConnessione();
                        if (!_stopwatch.IsRunning)
                        {
                            return false;
                        }
                        return true;
                    });
                }
            
        }

        /// <summary>
        /// Maps the connection state code to the indicator colour. On a disconnect, while the page
        /// is still active, it opens a new connection as the neutral client and rejoins the
        /// barber-and-day channel.
        /// </summary>
        private async Task LeggiStatoConnessione()
        {
            var result = (await service.CheckConnection()).ToString();
            // Example: at 3.4 s elapsed, (int)3.4 is 3 and 3 % 2 is 1, so the indicator is hidden;
            // at 4.1 s it is shown again.
            IsVisibleConnessioneSignalR = (int)_stopwatch.Elapsed.TotalSeconds % 2 == 0;
            switch (result)
            {
                case "CO": //CONNESSO
                    ConnessioneSignalRColor = Color.Green;
                    break;
                case "DI": //DISCONNESSO
                    ConnessioneSignalRColor = Color.Red;
                    // Once SignalRExit has stopped the stopwatch, the page is being left, so no
                    // reconnect is attempted.
                    if (!_stopwatch.IsRunning) break;
                    await service.InitAsync(App.GUID_ClienteNeutro);
                    // Same channel name InitializeAsync builds: the barber GUID, a pipe and the
                    // chosen day as yyyyMMdd, so a reconnect listens to the same day's updates.
                    string virtualchannel = App.GUID_Barbiere + "|" + Data.ToString("yyyyMMdd");
                    var userMessage = new UserConnectedMessage(App.GUID_ClienteNeutro, virtualchannel);
                    await service.JoinChannelAsync(userMessage);
                    break;
                case "CN": //CONNESSIONE IN CORSO
                    ConnessioneSignalRColor = Color.Yellow;
                    break;
                case "RC": //RICONNESSIONE IN CORSO
                    ConnessioneSignalRColor = Color.Orange;
                    break;
            }
        }

        /// <summary>
        /// Stopping the shared stopwatch also stops the connection timer on its next tick and
        /// prevents a reconnect in LeggiStatoConnessione.
        /// </summary>
        private async Task SignalRExit()
        {
            _stopwatch.Stop();
            service.DisconnectAsync();
        }

        /// <summary>
        /// Reloads the slots when another client on the channel posts a grid change of type NP or
        /// CP.
        /// </summary>
        private void Service_OnReceivedMessage(object sender, TheChat.Core.EventHandlers.MessageEventArgs e)
        {
            // Skips messages sent under this app's own neutral client GUID, so only changes from
            // others trigger a reload.
            if (e.Message.Sender == App.GUID_ClienteNeutro) return;
            if (e.Message.TypeInfo.Name == "SimpleTextMessage")
            {
                var mexRif = (SimpleTextMessage)e.Message;
                // The message text is a JSON ItemGriglia2; only its TipologiaItem is read here.
                ItemGriglia2 itemGriglia = JsonConvert.DeserializeObject<ItemGriglia2>(mexRif.Text);
                if (itemGriglia.TipologiaItem == "NP" || itemGriglia.TipologiaItem == "CP")
                {
                    DoRileggi();
                }
            }
        }

        /// <summary>
        /// Repeats the loading step of InitializeAsync. The package path does not refresh the busy
        /// list; the single-query path refreshes it after the free list, because
        /// ChiediFasceOccupate filters against ListaDisponibili.
        /// </summary>
        private async void DoRileggi()
        {
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili(false);
                ChiediFasceOccupate();
            }
        }

        private void DoFasciaGiorno(FasciaGiorno paramData)
        {
            // Filtra contains no awaits, so its work, including the new ListaDisponibili, is done
            // before the call returns.
            Filtra(paramData).Await();
        }

        /// <summary>
        /// Moves the band highlight from FasciaSelezionata to paramData and narrows the shown list
        /// to slots whose start hour lies in the band, both ends included.
        /// </summary>
        private async Task Filtra(FasciaGiorno paramData)
        {
            FasciaSelezionata.ColorePeriodo = Color.Black;
            FasciaSelezionata.ColoreSfera = Color.Transparent;
            FasciaSelezionata.IsActive = false;
            FasciaSelezionata = paramData;
            paramData.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;
            // Example: the 13–16 band keeps slots starting at 13:00 and 16:45 (hour 16) but not
            // 17:00; the all band uses 0–24 and keeps every slot.
            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Inizio.Hours >= paramData.inizio && p.Inizio.Hours <= paramData.fine));
        }

        /// <summary>
        /// Opens the pop-up that offers waiting for busy slots. It reads _listaOccupate, so
        /// ChiediFasceOccupate must already have filled it; only the first service is passed on.
        /// </summary>
        public void GoSeSiLibera()
        {
            // Stopping the refresh stopwatch makes the 100 ms countdown timer return false on its
            // next tick.
            if (TimerIsActive) { _stopwatchRefresh.Stop(); }
            SignalRExit();
            FasciaConNPostazioni t = new FasciaConNPostazioni() { Descrizione = AppResources.Tutte };//questo è solo per creare la lista delle OCCUPATE in caso voglia selezionare una singola postazione
            List<int> idDisponibilita = new List<int>();
            // The extra "All" entry collects every busy availability ID, so the next screen can
            // offer waiting for any of them at once. It is appended to a copy of the list, so a
            // later visit does not find it there.
            foreach (FasciaConNPostazioni f in _listaOccupate)
            {
                foreach (int r in f.ID_Disponibilita)
                {
                    idDisponibilita.Add(r);
                }
            }
            t.ID_Disponibilita = idDisponibilita;
            var elenco = new ObservableCollection<FasciaConNPostazioni>(_listaOccupate) { t };
            _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters { { "elenco", elenco }, { "Prestazione", ElencoPrestazioni[0] }, { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando } });
        }

        /// <summary>
        /// Undoes this step and returns to the date screen with the same booking data, so that
        /// screen can rebuild its state.
        /// </summary>
        public async void GoBack()
        {
            if (TimerIsActive) { _stopwatchRefresh.Stop(); }
            SignalRExit();
            // Clears the current step marker before App.NStepPrenotazione is decremented, so the
            // step bar shows this step as not done.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;
            NavigationParameters p = new NavigationParameters { { "Prestazioni", ElencoPrestazioni }, { "Data", Data }, { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando }, { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando }, { "step", ListaStepsDaVisualizzare }, { "elencoPP", elencoPP }, { "SceltaPostazioneConFoto", SceltaPostazioneConFoto } };
            NavigationParameters parameters = p;
            // The station is added only when one was chosen, so the date screen sees no Postazione
            // key otherwise.
            if (postazioneScelta != null) { parameters.Add("Postazione", postazioneScelta); }
            Show();
            // Shows the loader and waits 200 ms before navigating, giving the loader time to
            // appear.
            await Task.Delay(200);
            // The null and false arguments leave modal navigation at its default and turn the
            // transition animation off.
            await _navigationService.NavigateAsync("PrenotaData", parameters,null, false);
           
        }

      
        /// <summary>
        /// Handles a tapped slot: stops both timers, drops the cached package queries, marks this
        /// step done with the slot text and moves to the confirmation screen.
        /// </summary>
        public async void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotaOra | Chips");
            if (TimerIsActive) { _stopwatchRefresh.Stop(); }
            SignalRExit();
            // Empties every package cache entry this page read, so a later visit fetches fresh
            // availability instead of the copy that may now include the slot being booked.
            foreach (string paramToDelete in _elencoKeyPacchettoDaCancellare)
            {
                MonkeyCache.FileStore.Barrel.Current.Empty(paramToDelete);
            }
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            App.NStepPrenotazione++;
            // Slots from the reversed-order package attempt carry their own copy of the swapped
            // service list, so the confirmation gets the order that matches the chosen slot.
            if (paramData.ElencoPrestazioni != null)
            {
                ElencoPrestazioni = new ObservableCollection<Prestazione>(paramData.ElencoPrestazioni);
            }

            NavigationParameters p = new NavigationParameters { { "Prestazioni", ElencoPrestazioni }, { "Data", Data }, { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando }, { "Fascia", paramData }, { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando }, { "step", ListaStepsDaVisualizzare } };
            NavigationParameters parameters = p;
            if (postazioneScelta != null) { parameters.Add("Postazione", postazioneScelta); }
            Show();
            await Task.Delay(200);
            _navigationService.NavigateAsync("PrenotaConferma", parameters);
        }

        /// <summary>
        /// Loads the free slots in one query and sets the visibility flags for the result: null
        /// (request failed) and empty both show the reload control, a single no-times entry shows
        /// the empty message, and anything else shows the list.
        /// </summary>
        public async Task ChiediFasceDisponibili(bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili");
            ListaDaVisualizzareCompleta = await LeggiFasceDisponibili(false);

            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    // The server reports no free time as one entry with this description rather
                    // than an empty list.
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        IsVisibleFasceGiorno = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        // Above 15 slots the day-band filter is shown. Example: 20 slots, 8 before
                        // 13:00 and 12 from 17:00 on, give the bands all, up to 12 and from 17;
                        // 13–16 is left out because no slot starts then.
                        if (ListaDaVisualizzareCompleta.Count > 15)
                        {
                            IsVisibleFasceGiorno = true;
                            ListaFasceGiorno.Clear();
                            // The all band starts selected, matching ListaDisponibili, which holds
                            // the full list until a band is tapped.
                            ListaFasceGiorno.Add(new FasciaGiorno { descrizione = AppResources.Tutte, inizio = 0, fine = 24, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                            FasciaSelezionata = ListaFasceGiorno[0];
                            FasciaSelezionata.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.IsActive = true;
                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                            ObservableCollection<FasciaGiorno> l = new ObservableCollection<FasciaGiorno>();
                            l.Add(new FasciaGiorno { descrizione = AppResources.FinoAlle12, inizio = 0, fine = 12 });
                            l.Add(new FasciaGiorno { descrizione = "13-16", inizio = 13, fine = 16 });
                            l.Add(new FasciaGiorno { descrizione = AppResources.Dalle17InPoi, inizio = 17, fine = 23 });
                            foreach (var item in l)
                            {
                                // A band is added only when at least one slot's start hour falls
                                // inside it, so no band filters to an empty list.
                                if (ListaDaVisualizzareCompleta.Count(p => p.Inizio.Hours >= item.inizio && p.Inizio.Hours <= item.fine) > 0)
                                { ListaFasceGiorno.Add(new FasciaGiorno { descrizione = item.descrizione, inizio = item.inizio, fine = item.fine, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f }); }
                            }
                        }
                        else
                        {
                            IsVisibleFasceGiorno = false;
                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                }
                else
                {
                    // An empty list is treated as a failed read: the reload control is shown, not
                    // the empty message.
                    IsEmptyList = false;
                    IsVisibleList = false;
                    IsVisibleRileggi = true;
                    IsVisibleFasceGiorno = false;
                }
            }
            else
            {
                IsVisibleList = false;
                IsEmptyList = false;
                IsVisibleFasceGiorno = false;
                IsVisibleRileggi = true;
            }
        }

        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili(bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili");
            ObservableCollection<FasciaConNPostazioni> _listaDiDaRitornare = new ObservableCollection<FasciaConNPostazioni>();
            // Each read is retried up to 5 times on WebException, HttpRequestException or
            // TimeoutException. The wait before retry n is 2^n seconds, so the waits are 2, 4, 8,
            // 16 and 32 s, about 62 s in all before null is returned.
            return (await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibili2(mostratutto))).Result;
        }

        /// <summary>
        /// One attempt of the free-slot query: posts the booking data as JSON and deserializes the
        /// returned slot list. Transport errors are rethrown for the retry policy; a server problem
        /// message ends with null and no retry.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2(bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili2");
            // IsWaiting is reset before any exception is rethrown, so the busy indicator clears
            // between retries.
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functionapp.example/api/ChiediFascieDisponibili";
                    // The function key header comes from LeggiInformazioniMancanti.RecuperaKey for
                    // this URL and is fetched again on each attempt.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> d = new Dictionary<string, string> {
                    { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                    };
                    StringBuilder sb = new StringBuilder();
                    // Joins the service IDs with pipes; IDs 4, 9 and -10 give "4|9|-10" once the
                    // trailing pipe is removed. With no services the removal would run on an empty
                    // builder, hence the non-empty precondition on ElencoPrestazioni.
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => { sb.Append(s.ID.ToString() + "|"); });
                    sb.Remove(sb.Length - 1, 1);
                    d.Add("prestazioni", sb.ToString());
                    // Both the chosen day and the device's current date and time are sent as
                    // separate numeric fields.
                    d.Add("giornoscelto", Data.Day.ToString());
                    d.Add("mesescelto", Data.Month.ToString());
                    d.Add("annoscelto", Data.Year.ToString());
                    d.Add("giornoattuale", DateTime.Now.Day.ToString());
                    d.Add("meseattuale", DateTime.Now.Month.ToString());
                    d.Add("annoattuale", DateTime.Now.Year.ToString());
                    d.Add("oreattuale", DateTime.Now.Hour.ToString());
                    d.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    // The keys are added only when they apply, so the server receives no
                    // id_postazione or mostratutto otherwise.
                    if (postazioneScelta != null) { d.Add("id_postazione", postazioneScelta.ID.ToString()); }
                    if (mostratutto) { d.Add("mostratutto", "True"); }
                    var content = new StringContent(JsonConvert.SerializeObject(d), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(string.Format(url), content);
                    result.EnsureSuccessStatusCode();
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (Exception er)
            {
                error = er;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                IsVisibleRileggi = true;
                throw error;
            }
            else
            {
                // The problem text arrives with a success status, so it is handled here: the
                // reload control is shown and null is returned.
                if (risultato.Contains("Ci sono stati dei problemi")) { IsVisibleRileggi = true; return null; }
                else { IsVisibleRileggi = false; return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato); }
            }
        }

        /// <summary>
        /// Builds the slots for a service package. A start is kept only when each later service has
        /// a free slot starting exactly when the previous one ends, with negative IDs standing for
        /// pauses of that many minutes. With both a B and a T service, a second pass swaps their
        /// positions and the two results are merged.
        /// </summary>
        public async Task ChiediFasceDisponibiliPacchetto()
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibiliPacchetto");

            // Only the first service of each type is found, so only those two trade places in the
            // second pass.
            Prestazione _tempB = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "B");
            Prestazione _tempT = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "T");
            if (_tempB != null && _tempT != null)//SE CI SONO TAGLIO E BARBA
            {
                int indiceB = ElencoPrestazioni.IndexOf(_tempB);
                int indiceT = ElencoPrestazioni.IndexOf(_tempT);
                ObservableCollection<FasciaConNPostazioni> _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>();
                ObservableCollection<FasciaConNPostazioni> _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>();

                //prova con primo ordine di PRESTAZIONI ESISTENTI

                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdinePredefinito);
                // Start candidates are the first service's slots at its own station, read with
                // mostratutto off.
                _listaPrimoTentativo = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, false);

                //Ripopolo Lista Vera Occorrenze per prima Prestazione (NON devo scartare nessuna Occorrenza perchè le Prestazioni Singole possono fare ORARIO SPEZZATO CON PAUSA e quindi non ci sono problemi è la Prestazione Singola che cercherà di prendere SOLO gli orari disponibili )
                foreach (FasciaConNPostazioni itemF2 in _listaPrimoTentativo)
                {
                    itemF2.Attiva = true;
                    itemF2.ID_DisponibilitaPacchetto = new List<int>();
                    itemF2.InizioMezzaFasciaPacchetto = new List<bool>();
                }

                //Completo Vera Lista con successivi gruppi di Occorrenze per ogni Prestazione
                TimeSpan fineFasciaPrecedente = new TimeSpan();
                foreach (FasciaConNPostazioni itemF in _listaPrimoTentativo)
                {
                    //aggiungo l'elemento PrimoTentativo e controllo se QUELL'ELEMENTO ha FINALE
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    // Starts at 1 because the first service is the candidate itself.
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)//ho già tolto la prima!!
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            ObservableCollection<FasciaConNPostazioni> _lista2 = new ObservableCollection<FasciaConNPostazioni>();
                            // This read repeats for every candidate, but
                            // LeggiFasceDisponibiliPacchetto1 serves it from the five-minute cache
                            // after the first non-empty result, so the server is asked about once
                            // per service and station.
                            FasciaConNPostazioni itemOccorrenza = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (itemOccorrenza == null)
                            {
                                // One gap breaks the chain, so the candidate is dropped and the
                                // remaining services are not checked.
                                itemF.Attiva = false;
                                break;
                                //uscire fuori!! questo non va preso!!
                            }
                            else
                            {
                                //aggiungo successivamente tutte le varie occorrenze (sempre in base a Inizio orario)
                                fineFasciaPrecedente = itemOccorrenza.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(itemOccorrenza.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(itemOccorrenza.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            //ho NEGATIVO, devo fare la procedura un po'diversa, 
                            //mi aspetto che ci sia uno "0" in Lista, 
                            //aggiungo come minuti i minuti canonici e non li cerco in DB;
                            //il "-" lo uso solo se voglio saltare degli slot e quindi invecchiare le date
                            //quindi avrò un difetto se faccio alcune prestazioni con "0" che le altre no!!
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            var lista = new List<int> { 0 };
                            itemF.ID_DisponibilitaPacchetto.AddRange(lista);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }
                //a questo punto, si spera, ci sarà chi deve essere ATTIVATO e chi DISATTIVATO
                //tolgo le fasce che non hanno tutti sequenziali, se in Lista ho ID negativi è giusto che li prenda tutti;
                _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo.Where(p => p.Attiva));

                //Scambio Prestazioni e cerco di visualizzare le Occorrenze (visto che gran probabilmente ho scartato un sacco di orari disponibili con il primo tentativo)
                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdineInverso);
                // Swaps the first B and first T in place, so the whole second pass, including the
                // first-service read, uses the reversed order.
                ElencoPrestazioni[indiceB] = _tempT;
                ElencoPrestazioni[indiceT] = _tempB;
                _listaSecondoTentativo = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, false);

                //Ripopolo Lista Vera Occorrenze per prima Prestazione (NON devo scartare nessuna Occorrenza perchè le Prestazioni Singole possono fare ORARIO SPEZZATO CON PAUSA e quindi non ci sono problemi è la Prestazione Singola che cercherà di prendere SOLO gli orari disponibili )
                foreach (FasciaConNPostazioni itemF2 in _listaSecondoTentativo)
                {
                    itemF2.Attiva = true;
                    itemF2.ID_DisponibilitaPacchetto = new List<int>();
                    itemF2.InizioMezzaFasciaPacchetto = new List<bool>();
                    // Each second-pass slot keeps a copy of the swapped order, which Chips later
                    // forwards with that slot.
                    itemF2.ElencoPrestazioni = new ObservableCollection<Prestazione>(ElencoPrestazioni);
                }

                //Completo Vera Lista con successivi gruppi di Occorrenze per ogni Prestazione
                fineFasciaPrecedente = new TimeSpan();
                // Same chaining as the first pass, now following the swapped order.
                foreach (FasciaConNPostazioni itemF in _listaSecondoTentativo)
                {
                    //aggiungo l'elemento PrimoTentativo e controllo se QUELL'ELEMENTO ha FINALE
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)//ho già tolto la prima!!
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            ObservableCollection<FasciaConNPostazioni> _lista2 = new ObservableCollection<FasciaConNPostazioni>();
                            FasciaConNPostazioni itemOccorrenza = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (itemOccorrenza == null)
                            {
                                itemF.Attiva = false;
                                break;
                                //uscire fuori!! questo non va preso!!
                            }
                            else
                            {
                                //aggiungo successivamente tutte le varie occorrenze (sempre in base a Inizio orario)
                                fineFasciaPrecedente = itemOccorrenza.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(itemOccorrenza.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(itemOccorrenza.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            //ho NEGATIVO, devo fare la procedura un po'diversa, 
                            //mi aspetto che ci sia uno "0" in Lista, 
                            //aggiungo come minuti i minuti canonici e non li cerco in DB;
                            //il "-" lo uso solo se voglio saltare degli slot e quindi invecchiare le date
                            //quindi avrò un difetto se faccio alcune prestazioni con "0" che le altre no!!
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            var lista = new List<int> { 0 };
                            itemF.ID_DisponibilitaPacchetto.AddRange(lista);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }
                //a questo punto, si spera, ci sarà chi deve essere ATTIVATO e chi DISATTIVATO
                //tolgo le fasce che non hanno tutti sequenziali, se in Lista ho ID negativi è giusto che li prenda tutti;
                _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaSecondoTentativo.Where(p => p.Attiva));

                //rimetto a posto le 2 prestazioni per poi convertire in oservablecollection
                ElencoPrestazioni[indiceB] = _tempB;
                ElencoPrestazioni[indiceT] = _tempT;

                //ora andrei a mettere insieme i 2 elenchi per poter mostrare TUTTI gli orari;
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo);
                foreach (FasciaConNPostazioni item in _listaSecondoTentativo)
                {
                    if (ListaDaVisualizzareCompleta.FirstOrDefault(x => x.Descrizione == item.Descrizione) == null)
                    {
                        ListaDaVisualizzareCompleta.Add(item);
                    }
                }
                // The merge appends second-pass slots at the end, so the list is sorted by start
                // time again.
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.OrderBy(x => x.Inizio));
            }
            else
            {
                //SE CI SONO 2 TAGLIO O 2 BARBA O 1 SOLO MAI E POI MAI
                int indiceT = 0;
                // A positive first ID is used as is. For a pause at index 0, a real service of the
                // same duration stands in to read start slots; with no match the ID stays 0.
                if (ElencoPrestazioni[0].ID > 0) { indiceT = ElencoPrestazioni[0].ID; }
                else
                {
                    /*facciamo una lista, in orari unici (quindi legati a 0) e sott'altezza (quindi troviamo la durata 
                     * massima dei Tagli e delle Barbe e usiamo quell'ID per il FIRST) */
                    Prestazione itemrif = (await LeggiPrestazioni(0, false))
                        .FirstOrDefault(s => s.NMinuti == ElencoPrestazioni[0].NMinuti);
                    if (itemrif != null) { indiceT = itemrif.ID; }
                }

                ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto1(indiceT, ElencoPrestazioni[0].ID_PostazionePerRiga, false);

                //Ripopolo Lista Vera Occorrenze per prima Prestazione (NON devo scartare nessuna Occorrenza perchè le Prestazioni Singole possono fare ORARIO SPEZZATO CON PAUSA e quindi non ci sono problemi è la Prestazione Singola che cercherà di prendere SOLO gli orari disponibili )
                foreach (FasciaConNPostazioni itemF2 in ListaDaVisualizzareCompleta)
                {
                    itemF2.Attiva = true;
                    itemF2.ID_DisponibilitaPacchetto = new List<int>();
                    itemF2.InizioMezzaFasciaPacchetto = new List<bool>();
                }

                //Completo Vera Lista con successivi gruppi di Occorrenze per ogni Prestazione
                TimeSpan fineFasciaPrecedente = new TimeSpan();
                // Same chaining as in the two-pass branch, over a single order.
                foreach (FasciaConNPostazioni itemF in ListaDaVisualizzareCompleta)
                {
                    //aggiungo l'elemento PrimoTentativo e controllo se QUELL'ELEMENTO ha FINALE
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            ObservableCollection<FasciaConNPostazioni> _lista2 = new ObservableCollection<FasciaConNPostazioni>();
                            FasciaConNPostazioni itemOccorrenza = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);

                            if (itemOccorrenza == null)
                            {
                                itemF.Attiva = false;
                                break;
                                //uscire fuori!! questo non va preso!!
                            }
                            else
                            {
                                //aggiungo successivamente tutte le varie occorrenze (sempre in base a Inizio orario)
                                fineFasciaPrecedente = itemOccorrenza.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(itemOccorrenza.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(itemOccorrenza.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            //ho NEGATIVO, devo fare la procedura un po'diversa, 
                            //mi aspetto che ci sia uno "0" in Lista, 
                            //aggiungo come minuti i minuti canonici e non li cerco in DB;
                            //il "-" lo uso solo se voglio saltare degli slot e quindi invecchiare le date
                            //quindi avrò un difetto se faccio alcune prestazioni con "0" che le altre no!!
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            var lista = new List<int> { 0 };
                            itemF.ID_DisponibilitaPacchetto.AddRange(lista);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }
                //a questo punto, si spera, ci sarà chi deve essere ATTIVATO e chi DISATTIVATO
                //tolgo le fasce che non hanno tutti sequenziali, se in Lista ho ID negativi è giusto che li prenda tutti;
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Attiva));
            }

            // Same display rules as ChiediFasceDisponibili, except that an empty list shows the
            // empty message too and the no-times entry is matched against the localized resource
            // text.
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == AppResources.NessunOrarioDisponibileMaiuscolo)
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        IsVisibleFasceGiorno = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        // Above 15 slots the same day bands are built as in
                        // ChiediFasceDisponibili, with the all band selected.
                        if (ListaDaVisualizzareCompleta.Count > 15)
                        {
                            IsVisibleFasceGiorno = true;
                            ListaFasceGiorno.Clear();
                            ListaFasceGiorno.Add(new FasciaGiorno { descrizione = AppResources.Tutte, inizio = 0, fine = 24, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f });
                            FasciaSelezionata = ListaFasceGiorno[0];
                            FasciaSelezionata.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.IsActive = true;
                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                            ObservableCollection<FasciaGiorno> l = new ObservableCollection<FasciaGiorno>();
                            l.Add(new FasciaGiorno { descrizione = AppResources.FinoAlle12, inizio = 0, fine = 12 });
                            l.Add(new FasciaGiorno { descrizione = "13-16", inizio = 13, fine = 16 });
                            l.Add(new FasciaGiorno { descrizione = AppResources.Dalle17InPoi, inizio = 17, fine = 23 });
                            foreach (var item in l)
                            {
                                if (ListaDaVisualizzareCompleta.Count(p => p.Inizio.Hours >= item.inizio && p.Inizio.Hours <= item.fine) > 0)
                                { ListaFasceGiorno.Add(new FasciaGiorno { descrizione = item.descrizione, inizio = item.inizio, fine = item.fine, ColoreSfera = Color.Transparent, ColorePeriodo = Color.Black, IsActive = false, Opacity = 0.5f }); }
                            }
                        }
                        else
                        {
                            IsVisibleFasceGiorno = false;
                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                }
                else
                {
                    IsEmptyList = true;
                    IsVisibleList = false;
                    IsVisibleRileggi = true;
                    IsVisibleFasceGiorno = false;
                }
            }
            else
            {
                IsEmptyList = true;
                IsVisibleList = false;
                IsVisibleRileggi = true;
                IsVisibleFasceGiorno = false;
            }
        }

        /// <summary>
        /// Reads the slots for one service at one station through a file cache keyed by day,
        /// service, station and mode. Entries stay fresh for five minutes, and offline any stored
        /// entry is used even if expired. It never returns null.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto1(int id_prestazione, int id_postazione, bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto1");
            // The mode has no separator; example: service 12 at station 3 with mostratutto on ends
            // in "|12|3True".
            string key = "LeggiFasceDisponibiliPacchetto|" + Data.ToString("yyyyMMdd") + "|" + id_prestazione.ToString() + "|" + id_postazione.ToString() + mostratutto.ToString();
            ObservableCollection<FasciaConNPostazioni> _listaDiDaRitornare = new ObservableCollection<FasciaConNPostazioni>();
            // Without internet access any stored copy is returned, expired or not; with no copy
            // the request below is still tried.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && MonkeyCache.FileStore.Barrel.Current.Exists(key)) { return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key); }
            // Online, an unexpired stored copy is returned without a request.
            if (MonkeyCache.FileStore.Barrel.Current.IsExpired(key) == false)
            {
                if (MonkeyCache.FileStore.Barrel.Current.Exists(key))
                {
                    return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
                }
            }
            // Same retry policy as the other reads; after the last failed attempt the captured
            // result is null.
            _listaDiDaRitornare = (await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione, mostratutto))).Result;
            if (_listaDiDaRitornare != null)
            {
                // Only non-empty results are stored, so an empty answer is asked for again on the
                // next call.
                if (_listaDiDaRitornare.Count > 0)
                {
                    MonkeyCache.FileStore.Barrel.Current.Add(key, _listaDiDaRitornare, expireIn: TimeSpan.FromMinutes(5));
                }
            }
            // Recorded even when nothing was stored; emptying a key that holds nothing leaves the
            // cache as it was.
            if (!_elencoKeyPacchettoDaCancellare.Contains(key)) { _elencoKeyPacchettoDaCancellare.Add(key); }
            return _listaDiDaRitornare ?? new ObservableCollection<FasciaConNPostazioni>();
        }

        /// <summary>
        /// One attempt of the single-service slot query; unlike LeggiFasceDisponibili2 it sends one
        /// service ID, always sends the station and leaves IsWaiting alone.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione, int id_postazione, bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto2");
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functionapp.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> d = new Dictionary<string, string> {
                    { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                    };
                    d.Add("id_prestazione", id_prestazione.ToString());
                    d.Add("giornoscelto", Data.Day.ToString());
                    d.Add("mesescelto", Data.Month.ToString());
                    d.Add("annoscelto", Data.Year.ToString());
                    d.Add("giornoattuale", DateTime.Now.Day.ToString());
                    d.Add("meseattuale", DateTime.Now.Month.ToString());
                    d.Add("annoattuale", DateTime.Now.Year.ToString());
                    d.Add("oreattuale", DateTime.Now.Hour.ToString());
                    d.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    // Sent even when zero, the value a per-row station takes when none is set.
                    d.Add("id_postazione", id_postazione.ToString());
                    if (mostratutto) { d.Add("mostratutto", "True"); }
                    var content = new StringContent(JsonConvert.SerializeObject(d), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(string.Format(url), content);
                    result.EnsureSuccessStatusCode();
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                IsVisibleRileggi = true;
                throw error;
            }
            else
            {
                // A server problem message yields null with no retry;
                // LeggiFasceDisponibiliPacchetto1 then returns an empty list, which drops every
                // candidate that needs this service.
                if (risultato.Contains("Ci sono stati dei problemi")) { IsVisibleRileggi = true; return null; }
                else
                {
                    IsVisibleRileggi = false;
                    ObservableCollection<FasciaConNPostazioni> fasce = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                    return fasce;
                }
            }
        }

        /// <summary>
        /// Reads services with the same retry policy; after the last failed attempt the result is
        /// null, so callers must allow for it.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Analytics.TrackEvent("Prenota | LeggiPrestazioni");
            ObservableCollection<Prestazione> _listaDaRitornare = new ObservableCollection<Prestazione>();
            return (await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiPrestazioni2(id_PrestazioneSingola, ancheUsoInterno))).Result;
        }

        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functionapp.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> d = new Dictionary<string, string>();
                    // ID 0 asks for the client's bookable services with their rows, adding
                    // internal-use ones on request; any other ID asks for that one service of the
                    // current barber, internal use included.
                    if (id_PrestazioneSingola == 0)
                    {
                        d.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        d.Add("soloprenotabili", "1");
                        d.Add("conrighe", "1");
                        if (ancheUsoInterno) { d.Add("ancheusointerno", "1"); }
                    }
                    else
                    {
                        d.Add("id", id_PrestazioneSingola.ToString());
                        d.Add("id_barbiere", App.ID_Barbiere.ToString());
                        d.Add("ancheusointerno", "1");
                    }
                    d.Add("richiestoda", "B");

                    StringContent content = new StringContent(JsonConvert.SerializeObject(d), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(string.Format(url), content);
                    result.EnsureSuccessStatusCode();
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            if (error != null)
            {
                Analytics.TrackEvent("Prenota | CreateList | KO");
                throw error;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
            }
        }

        /// <summary>
        /// Loads the busy slots and keeps only those not already shown as free, then shows the
        /// wait-for-release button only when at least one remains. A failed read leaves the list
        /// empty and the button as it was.
        /// </summary>
        private async Task ChiediFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> _lista = await LeggiFasceOccupate();
            // Replaced before the read result is checked, so after a failed read GoSeSiLibera
            // finds an empty list rather than the previous one.
            _listaOccupate = new ObservableCollection<FasciaConNPostazioni>();

            if (_lista != null)
            {
                // Example: busy answer 09:00, 09:30, 10:00 with 09:30 shown as free keeps 09:00
                // and 10:00. When ListaDisponibili is null (no free time), every busy slot is
                // kept.
                if (ListaDisponibili != null)
                {
                    foreach (FasciaConNPostazioni cus in _lista)
                    {
                        if (!ListaDisponibili.Any(cus2 => cus2.Descrizione == cus.Descrizione))
                        {
                            _listaOccupate.Add(cus);
                        }
                    }
                }
                else
                {
                    foreach (FasciaConNPostazioni cus in _lista)
                    {
                        _listaOccupate.Add(cus);
                    }
                }

                if (_listaOccupate.Count > 0)
                {
                    IsVisibleSeSiLibera = true;
                }
                else
                {
                    IsVisibleSeSiLibera = false;
                }
            }
        }

        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> _listaDaRitornare = new ObservableCollection<FasciaConNPostazioni>();
            return (await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () => await LeggiFasceOccupate2())).Result;
        }

        /// <summary>
        /// One attempt of the busy-slot query: the same body as the free-slot query plus the
        /// occupate flag and, when known, the opening-hour bounds.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2");
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functionapp.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> d = new Dictionary<string, string> {
                    { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                    };
                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => { sb.Append(s.ID.ToString() + "|"); });
                    sb.Remove(sb.Length - 1, 1);
                    d.Add("prestazioni", sb.ToString());
                    d.Add("giornoscelto", Data.Day.ToString());
                    d.Add("mesescelto", Data.Month.ToString());
                    d.Add("annoscelto", Data.Year.ToString());
                    d.Add("giornoattuale", DateTime.Now.Day.ToString());
                    d.Add("meseattuale", DateTime.Now.Month.ToString());
                    d.Add("annoattuale", DateTime.Now.Year.ToString());
                    d.Add("oreattuale", DateTime.Now.Hour.ToString());
                    d.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    d.Add("occupate", "X");
                    if (postazioneScelta != null) { d.Add("id_postazione", postazioneScelta.ID.ToString()); }
                    // Both bounds must be positive; a failed parse leaves 0, which keeps both out
                    // of the request.
                    if (orarioMin > 0 && orarioMax > 0) { d.Add("orariomin", orarioMin.ToString()); d.Add("orariomax", orarioMax.ToString()); }
                    var content = new StringContent(JsonConvert.SerializeObject(d), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(string.Format(url), content);
                    result.EnsureSuccessStatusCode();
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2 | KO");
                throw error;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
            }
        }

        /// <summary>
        /// Shows a one-second toast with black text on the app's PrimaryColor.
        /// </summary>
        private static void Toast(string Testo)
        {
            Acr.UserDialogs.ToastConfig t = new Acr.UserDialogs.ToastConfig(Testo);
            t.SetDuration(1000);
            t.MessageTextColor = Color.Black;
            t.SetBackgroundColor((Color)Application.Current.Resources["PrimaryColor"]);
            Acr.UserDialogs.UserDialogs.Instance.Toast(t);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Reads the countdown setting and the navigation parameters, going back when Prestazioni
        /// (or an empty list), the client ID or the day is absent. It then marks the current step,
        /// loads opening hours and slots, joins the day's chat channel, hides the loader and starts
        /// the countdown.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // A non-zero value enables the automatic reload every that many seconds.
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            if (_timerValue != 0)
            {
                TimerIsActive = true;
                _stopwatchRefresh = new Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;

                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
                IsVisibleClockBlack = true;

            }
            else
            {
                TimerIsActive = false;
            }

            // Optional parameters keep their defaults when absent.
            if (parameters.ContainsKey("SceltaPostazioneConFoto")) { SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"]; }
            if (parameters.ContainsKey("elencoPP")) { elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"]; }
            if (parameters.ContainsKey("step")) { ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"]; }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                    return;
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando")) { _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"]; }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }
            if (parameters.ContainsKey("Data")) { Data = (DateTime)parameters["Data"]; }
            else { await _navigationService.GoBackAsync(); return; }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando")) { _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString(); }
            if (parameters.ContainsKey("Postazione")) { postazioneScelta = (Postazione)parameters["Postazione"]; }
            // Uses App.NStepPrenotazione as the index into the step list from the step parameter,
            // so that list must hold an entry at that index.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            //CARICO GLI ORARI
            string risultato2 = await LeggiInformazioniMancanti.LeggiOrariMinMax();
            // Expects "min|max"; example: "9|19" gives 9 and 19. Text without a pipe leaves both
            // at 0.
            if (risultato2.Contains("|"))
            {
                var risultato = risultato2.Split('|');
                if (risultato.Length > 0) { int.TryParse(risultato[0], out int _orarioMin); orarioMin = _orarioMin; }
                if (risultato.Length > 1) { int.TryParse(risultato[1], out int _orarioMax); orarioMax = _orarioMax; }
            }
            // Same choice as DoRileggi: a per-row station on the first service selects the package
            // path.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili(false);
                // Runs after the free list is in place, because it filters busy slots against
                // ListaDisponibili.
                ChiediFasceOccupate();
            }
           
            
            // Joining after the first load means changes posted by others from now on trigger
            // DoRileggi.
            await service.InitAsync(App.GUID_ClienteNeutro);

            string virtualchannel = App.GUID_Barbiere + "|" + Data.ToString("yyyyMMdd");

            var userMessage = new UserConnectedMessage(App.GUID_ClienteNeutro, virtualchannel);

            await service.JoinChannelAsync(userMessage);

            Hide();

            // The countdown starts only after the first load, so it measures time since the slots
            // were shown.
            if (TimerIsActive) { StartTimerRefresh(); }
        }

        /// <summary>
        /// Ticks every 100 ms while the refresh stopwatch runs; GoBack, Chips and GoSeSiLibera stop
        /// it, and the callback then returns false to end the timer.
        /// </summary>
        private void StartTimerRefresh()
        {
            if (!_stopwatchRefresh.IsRunning)
            {
                _stopwatchRefresh.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");


                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    // Whole seconds left; example: a 60-second countdown at 55.3 s elapsed gives
                    // 60 - 55 = 5, which already turns the clock red.
                    Time = _nSeconds - (int)_stopwatchRefresh.Elapsed.TotalSeconds;
                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }
                    // Truncation keeps Time at 0 for a full second, so a 100 ms tick sees it; the
                    // stopwatch restarts from zero and the slots reload.
                    if (Time == 0)
                    {
                        TimerTextColor = Color.FromHex("#FFFFFF");
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = true;
                        _stopwatchRefresh.Restart();
                        DoRileggi();
                        return true;
                    }


                    if (!_stopwatchRefresh.IsRunning)
                    {
                        return false; //cancella il timer se l'ho terminato sennò resta sospeso
                    }

                    return true;
                });
            }

        }

        /// <summary>
        /// Forwards to the platform loader through DependencyService, always with an empty text.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
