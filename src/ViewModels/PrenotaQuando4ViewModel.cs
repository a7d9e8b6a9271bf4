/*
 * Backs the booking step where the user picks a time slot: for each loaded day and each
 * workstation it posts a slot query to the booking API and exposes one DataPostazioneUnica row per
 * pair in Elenco. InitializeAsync has to run first, because it fills in the services, client ID,
 * steps, time bounds and the three starting days that every read uses. Two Device timers run
 * beside the reads. One polls the chat connection every second, recolours its indicator and
 * rejoins the per-day channels, whose booking messages trigger a full reload; the other, when the
 * barber sets a countdown, reloads the list each time it runs out. Picking a slot, opening the
 * notify popup or going back stops both timers and navigates with the booking state and an updated
 * App.NStepPrenotazione.
 */
using Acr.UserDialogs;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.Permissions;
using Polly;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TheChat.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class PrenotaQuando4ViewModel: ChildBaseViewModel, IInitializeAsync, Helpers.ILoaderInterface
    {
        /// <summary>
        /// Builds a fresh command on every get, unlike the two commands below, which are created
        /// once and cached in their backing fields.
        /// </summary>
        public DelegateCommand AggiungiDataCommand => new DelegateCommand(DoAggiungiData);
        public DelegateCommand<DataPostazioneUnica> SeSiLiberaCommand => _selItemCommand2 ??= new DelegateCommand<DataPostazioneUnica>(DoSeSiLibera);
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _selItemCommand ??= new DelegateCommand<FasciaConNPostazioni>(Chips);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public INavigationService _navigationService;
        public bool _iswaiting;
        public ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        /// <summary>
        /// Cache keys written by LeggiFasceDisponibiliPacchetto1; DoChips empties each of them
        /// before leaving, so the next visit reads fresh slots instead of cached ones.
        /// </summary>
        private List<string> _elencoKeyPacchettoDaCancellare = new List<string>();
        public bool _timerIsActive;
        public bool _isVisibleClockBlack;
        /// <summary>
        /// Static, so one stopwatch is shared by every instance of this view model. Its running
        /// state stops StartTimer from starting a second one-second poll and tells that poll when
        /// to end; SignalRExit stops it.
        /// </summary>
        private static Stopwatch _stopwatch = new Stopwatch();
        public bool isVisibleConnessioneSignalR;
        public bool isVisibleLeft;
        public bool isVisibleRight;
        /// <summary>
        /// Set while AggiungiData is appending a day, so a second tap during the reads is ignored
        /// instead of adding another day.
        /// </summary>
        public bool aggiungiDataIsWorking = false;
        /// <summary>
        /// Client ID sent in every slot request and passed on every navigation; InitializeAsync
        /// goes back if it is missing.
        /// </summary>
        public int _ID_ClienteCheStaPrenotando;

        public int _time;
        /// <summary>
        /// Countdown length in seconds as read in InitializeAsync; 0 leaves the automatic reload
        /// off.
        /// </summary>
        public int _timerValue;
        public int _nSeconds;

        /// <summary>
        /// Set to 3 in InitializeAsync, which loads today plus the next two days.
        /// </summary>
        public int nGiorniIniziali;
        /// <summary>
        /// Bounds parsed from LeggiOrariMinMax; they are sent to the slot query only when both are
        /// above zero.
        /// </summary>
        public int orarioMin;
        public int orarioMax;

        public string _Nome_ClienteCheStaPrenotando;
        public string dataDescrizione;

        /// <summary>
        /// Days currently on screen, in order. It starts as today and the next two days, grows by
        /// one day per AggiungiData, and gives the names of the chat channels that are joined.
        /// </summary>
        private List<DateTime> elencoDate = new List<DateTime>();
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        public Color _timerTextColor;
        public Color _coloreTestoTimer;
        /// <summary>
        /// Workstations passed in by the previous page; each loaded day gets one row per
        /// workstation.
        /// </summary>
        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();

        /// <summary>
        /// Rows bound to the view, one per day and workstation, in day-major order after
        /// LeggiElenco.
        /// </summary>
        public ObservableCollection<DataPostazioneUnica> elenco = new ObservableCollection<DataPostazioneUnica>();

        private DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        private DelegateCommand<DataPostazioneUnica> _selItemCommand2;
        /// <summary>
        /// Static like the stopwatch: each constructor replaces it with a new ChatService, so the
        /// poll timer and all channel calls use the one created last.
        /// </summary>
        private static ChatService service;
        private Color connessioneSignalRColor;
        /// <summary>
        /// Created only in InitializeAsync when the countdown is on; every Stop call is guarded by
        /// TimerIsActive because this field stays null otherwise.
        /// </summary>
        private Stopwatch _stopwatchRefresh;
        private Postazione postazioneScelta;
        public ObservableCollection<DataPostazioneUnica> Elenco
        {
            get { return elenco; }
            set { SetProperty(ref elenco, value); }
        }

        /// <summary>
        /// Subscribes to chat messages and starts the connection poll at construction, before
        /// InitializeAsync has loaded any day; until then the reconnect path joins no channels
        /// because elencoDate is empty.
        /// </summary>
        public PrenotaQuando4ViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            IsVisibleLeft = false;
            IsVisibleRight = true;
            service = new ChatService();
            service.OnReceivedMessage += Service_OnReceivedMessage;
            StartTimer();
        }

        private void StartTimer()
        {
            // Skips when the shared stopwatch already runs, so only one poll timer exists across
            // instances.
            if (!_stopwatch.IsRunning)
            {
                _stopwatch.Start(); //avvio stopwatch

                // Fires every second; returning true keeps the Xamarin timer alive, and false ends
                // it once SignalRExit has stopped the stopwatch. LeggiStatoConnessione is not
                // awaited, so a slow check can overlap the next tick.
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
        /// Maps the state code from CheckConnection to the indicator colour, and makes the
        /// indicator blink by tying its visibility to whether the whole elapsed seconds are even or
        /// odd.
        /// </summary>
        private async Task LeggiStatoConnessione()
        {

            string connettivita = (await service.CheckConnection()).ToString();

            // Example: 4.3 s elapsed gives 4, which is even, so the dot shows; 5.1 s gives 5 and
            // hides it, so it toggles about once a second.
            if ((int)_stopwatch.Elapsed.TotalSeconds % 2 == 0)
            {
                IsVisibleConnessioneSignalR = true;
            }
            else
            {
                IsVisibleConnessioneSignalR = false;
            }

            // Codes not listed here leave the colour unchanged.
            switch (connettivita)
            {
                case "CO":
                    ConnessioneSignalRColor = Color.Green;
                    break;

                case "DI":
                    ConnessioneSignalRColor = Color.Red;
                    // After SignalRExit the stopwatch is stopped, so a dropped connection on a
                    // page that is being left is not reopened.
                    if (!_stopwatch.IsRunning) break;
                    // Re-initialises the connection and rejoins, one after another, the same
                    // per-day channels that InitializeAsync joined.
                    await service.InitAsync(App.GUID_ClienteNeutro);

                    foreach (var singolaData in elencoDate)
                    {
                        // Channel name is the barber GUID, a pipe and the day as yyyyMMdd, the
                        // same format InitializeAsync uses; a different format here would not
                        // match the channels joined at start.
                        string channelName = App.GUID_Barbiere + "|" + singolaData.ToString("yyyyMMdd");
                        var cm = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, channelName);
                        await service.JoinChannelAsync(cm);
                    }

                    break;

                case "CN":
                    ConnessioneSignalRColor = Color.Yellow;
                    break;

                case "RC":
                    ConnessioneSignalRColor = Color.Orange;
                    break;
            }
        }

        /// <summary>
        /// Stopping the stopwatch first ends both the poll timer and the reconnect path;
        /// DisconnectAsync is not awaited.
        /// </summary>
        private async Task SignalRExit()
        {
            _stopwatch.Stop();
            service.DisconnectAsync();
        }

        /// <summary>
        /// Reloads the whole list when another sender reports a booking made or cancelled; messages
        /// sent under this client's own GUID are ignored.
        /// </summary>
        private void Service_OnReceivedMessage(object sender, TheChat.Core.EventHandlers.MessageEventArgs e)
        {
            if (e.Message.Sender == App.GUID_ClienteNeutro)
            {
                return;
            }
            else
            {
                switch (e.Message.TypeInfo.Name)
                {
                    case "SimpleTextMessage":
                        var msg = e.Message as TheChat.Messages.SimpleTextMessage;
                        // The message text is the JSON of an ItemGriglia2, and its TipologiaItem
                        // decides whether to reload.
                        ItemGriglia2 App2 = JsonConvert.DeserializeObject<ItemGriglia2>(msg.Text);

                        switch (App2.TipologiaItem)
                        {
                            case "NP":  //nuova prenotazione
                            case "CP":  //cancella prenotazione

                                // DoRileggi is async void, so the handler returns at once and the
                                // reload finishes later on its own.
                                DoRileggi();

                                break;
                        }

                        break;
                }
            }
        }
        /// <summary>
        /// Starts AggiungiData without awaiting it, so the command returns immediately.
        /// </summary>
        public void DoAggiungiData()
        {
            _ = AggiungiData();
        }
        private async Task AggiungiData()
        {
            if (!aggiungiDataIsWorking)
            {
                aggiungiDataIsWorking = true;
                // Appends the day after the last loaded one, which needs elencoDate to hold at
                // least one day; InitializeAsync puts in three. Example: with today, +1 and +2
                // loaded, this adds today +3.
                elencoDate.Add(elencoDate[elencoDate.Count - 1].AddDays(1));


                List<Task<DataPostazioneUnica>> elencoDataPPTask = new();

                // Rows are read only when the first service's ID_PostazionePerRiga is zero or
                // below. Otherwise no task is queued and no row is appended, though the day is
                // still added to elencoDate.
                if (ElencoPrestazioni[0].ID_PostazionePerRiga <= 0)
                {
                    #region LEGGI FASCE DISPONIBILI

                    foreach (var singolaPostazione in elencoPP)
                    {
                        elencoDataPPTask.Add(ChiediFasceDisponibili(elencoDate[elencoDate.Count - 1], singolaPostazione));
                    }

                    #endregion
                }

                // Task.WhenAll keeps the order of its tasks, so the new rows come out in elencoPP
                // order, after the rows already on screen.
                DataPostazioneUnica[] elencoDataPP = await Task.WhenAll(elencoDataPPTask);

                foreach (var ss in elencoDataPP)
                {
                    Elenco.Add(ss);
                }

                aggiungiDataIsWorking = false;
            }
        }

        public void DoSeSiLibera(DataPostazioneUnica paramdata)
        {
            _ = SeSiLibera(paramdata);
        }
        /// <summary>
        /// Opens the popup for being told when a slot frees up on paramdata's day, passing the
        /// taken slots plus an extra TUTTE entry.
        /// </summary>
        private async Task SeSiLibera(DataPostazioneUnica paramdata)
        {
            // Stops the automatic-reload countdown and the chat poll before leaving the page;
            // _stopwatchRefresh exists only when TimerIsActive is true.
            if (TimerIsActive)
            {
                _stopwatchRefresh.Stop();
            }

            _ = SignalRExit();

            // LeggiFasceOccupate returns null once its retries are used up. The empty collection
            // keeps the steps below working and leaves the TUTTE entry as the only item.
            ObservableCollection<FasciaConNPostazioni> paramElencoFasce = await LeggiFasceOccupate(paramdata.Data) ?? new ObservableCollection<FasciaConNPostazioni>();

            #region ARRICCHISCI CON TUTTE
            // TUTTE gathers the ID_Disponibilita of every taken slot so the popup can offer all of
            // them at once. Example: slots with IDs {3,4} and {9} give TUTTE {3,4,9}, which is
            // appended last.
            FasciaConNPostazioni tutte = new FasciaConNPostazioni
            {
                Descrizione = AppResources.Tutte // "TUTTE"
            };

            List<int> ID_Disponibilita = new List<int>();
            foreach (var singoloID1 in paramElencoFasce)
            {
                foreach (var singoloID2 in singoloID1.ID_Disponibilita)
                {
                    ID_Disponibilita.Add(singoloID2);
                }
            }

            tutte.ID_Disponibilita = ID_Disponibilita;

            paramElencoFasce.Add(tutte);
            #endregion

            // Only the first service is passed, along with the client ID.
            await _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters
            {
                { "elenco",paramElencoFasce },
                { "Prestazione",ElencoPrestazioni[0] },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando }
            });

        }

        private async Task AssegnaDescrizioneDate()
        {
        }

        /// <summary>
        /// Returns to the Prenota page one step back, carrying the services, the client and the
        /// steps so that page can rebuild its state.
        /// </summary>
        public async void GoBack()
        {
            if (TimerIsActive)
            {
                _stopwatchRefresh.Stop();
            }
            _ = SignalRExit();

            // The current step is reset before App.NStepPrenotazione is decremented; the other
            // order would blank the previous step instead.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;


            App.NStepPrenotazione--;

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }

            Show("un attimo...");
            await Task.Delay(200);
            await _navigationService.NavigateAsync("Prenota", parameters);
        }

        /// <summary>
        /// Async void wrapper used by the chat handler and the countdown timer, neither of which
        /// can await the reload.
        /// </summary>
        private async void DoRileggi()
        {
            await LeggiElenco();
        }

        /// <summary>
        /// Reads the slots of every loaded day for every workstation.
        /// </summary>
        private async Task LeggiElenco()
        {
            List<Task<DataPostazioneUnica>> elencoDataPPTask = new();

            // Requests are queued only when the first service's ID_PostazionePerRiga is zero or
            // below; otherwise the task list stays empty and Elenco is replaced by an empty
            // collection.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga <= 0)
            {
                #region LEGGI FASCE DISPONIBILI

                // Nested loops give day-major order. With 3 days and 2 workstations, 6 requests
                // run at once and the rows come out as day1/ws1, day1/ws2, day2/ws1 and so on.
                foreach (DateTime singolagiorno in elencoDate)
                {
                    foreach (var singolaPostazione in elencoPP)
                    {
                        elencoDataPPTask.Add(ChiediFasceDisponibili(singolagiorno, singolaPostazione));
                    }
                }

                #endregion
            }

            DataPostazioneUnica[] elencoDataPP = await Task.WhenAll(elencoDataPPTask);

            // Elenco is replaced rather than cleared, so SetProperty notifies the view of a whole
            // new list after every reload.
            Elenco = new ObservableCollection<DataPostazioneUnica>(elencoDataPP);
        }
        
        /// <summary>
        /// The picked slot is tied to the day of the row it came from.
        /// </summary>
        public void Chips(FasciaConNPostazioni paramData)
        {
            // Looks for the row whose slot list holds this exact slot object and takes its day; if
            // no row matches, it falls back to the first loaded day. DoChips is not awaited.
            DoChips(paramData, Elenco.FirstOrDefault(x => x.DataListaDisponibili?.Contains(paramData) == true)?.Data ?? elencoDate[0]);
        }
        /// <summary>
        /// Commits the picked slot: it stops both timers, clears the cached package reads, advances
        /// the step and opens PrenotaConferma with the day, the slot and the service order.
        /// </summary>
        private async Task DoChips(FasciaConNPostazioni paramData, DateTime Data)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | Chips");
            if (TimerIsActive)
            {
                _stopwatchRefresh.Stop();
            }
            _ = SignalRExit();

            // Drops every cached package read from this visit, so a later visit fetches fresh
            // slots rather than ones up to five minutes old.
            foreach (var keyPacchettoDaCancellare in _elencoKeyPacchettoDaCancellare)
            {
                Barrel.Current.Empty(keyPacchettoDaCancellare);
            }

            // Writes the slot's description into the current step before App.NStepPrenotazione
            // moves forward, so the label lands on the step just completed.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione++;

            // A slot built by the reversed-order search in ChiediFasceDisponibiliPacchetto carries
            // its own service order, which replaces the page's order so that the next page
            // receives it.
            if (paramData.ElencoPrestazioni != null)
            {
                this.ElencoPrestazioni = new ObservableCollection<Prestazione>(paramData.ElencoPrestazioni);
            }

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Data", Data);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Fascia", paramData);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }

            Show("un attimo...");
            await Task.Delay(200);
            // Navigation is not awaited; the method ends as soon as it has started.
            _ = _navigationService.NavigateAsync("PrenotaConferma", parameters);
        }

        /// <summary>
        /// Builds the row for one day and one workstation: a label for the day, the slot list from
        /// LeggiFasceDisponibili, and three visibility flags that choose between the slot strip,
        /// the SeSiLibera option and the no-availability message.
        /// </summary>
        public async Task<DataPostazioneUnica> ChiediFasceDisponibili(DateTime Data, Postazione postazione)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | ChiediFasceDisponibili");
            DataPostazioneUnica risultato = new DataPostazioneUnica();
            risultato.Data = Data;

            // Exact equality works because every day in elencoDate is built from DateTime.Today
            // and so falls at midnight. Later days use the ddd dd/MM format: an abbreviated day
            // name from the current culture, then a two-digit day and month.
            if (Data == DateTime.Today)
            {
                risultato.DataDescrizione = AppResources.Oggi;
            }
            else if (Data == DateTime.Today.AddDays(1))
            {
                risultato.DataDescrizione = AppResources.Domani;
            }
            else if (Data == DateTime.Today.AddDays(2))
            {
                risultato.DataDescrizione = AppResources.Dopodomani;
            }
            else
            {
                risultato.DataDescrizione = Data.ToString("ddd dd/MM");
            }

            risultato.NomePostazione = postazione.Descrizione;
            risultato.DataListaDisponibili = new ObservableCollection<FasciaConNPostazioni>();

            risultato.DataListaDisponibili = await LeggiFasceDisponibili(Data,postazione);

            // Null (a failed read or the server's error text), an empty list, and a single
            // placeholder row all hide the slot strip and ask ContaDisponibilita whether to show
            // SeSiLibera or the no-availability message. Any other list shows the slots.
            if (risultato.DataListaDisponibili != null)
            {
                if (risultato.DataListaDisponibili.Count > 0)
                {
                    // A lone placeholder row counts as having no slots; its description has to
                    // match exactly, including case.
                    if (risultato.DataListaDisponibili.Count == 1 && risultato.DataListaDisponibili[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                    {
                        risultato.IsVisibleDataScrollView = false;

                        // True shows the SeSiLibera option and false shows the no-availability
                        // message; the two branches below repeat the same test.
                        if (await LeggiInformazioniMancanti.ContaDisponibilita(Data))
                        {
                            risultato.IsVisibleNoDisponibilita = false;
                            risultato.IsVisibleSeSiLibera = true;
                        }
                        else
                        {
                            risultato.IsVisibleNoDisponibilita = true;
                            risultato.IsVisibleSeSiLibera = false;
                        }

                    }
                    else
                    {
                        risultato.IsVisibleDataScrollView = true;
                        risultato.IsVisibleNoDisponibilita = false;
                        risultato.IsVisibleSeSiLibera = false;
                    }
                }
                else
                {
                    risultato.IsVisibleDataScrollView = false;

                    if (await LeggiInformazioniMancanti.ContaDisponibilita(Data))
                    {
                        risultato.IsVisibleNoDisponibilita = false;
                        risultato.IsVisibleSeSiLibera = true;
                    }
                    else
                    {
                        risultato.IsVisibleNoDisponibilita = true;
                        risultato.IsVisibleSeSiLibera = false;
                    }
                }
            }
            else
            {
                risultato.IsVisibleDataScrollView = false;

                if (await LeggiInformazioniMancanti.ContaDisponibilita(Data))
                {
                    risultato.IsVisibleNoDisponibilita = false;
                    risultato.IsVisibleSeSiLibera = true;
                }
                else
                {
                    risultato.IsVisibleNoDisponibilita = true;
                    risultato.IsVisibleSeSiLibera = false;
                }
            }

            return risultato;
        }

        /// <summary>
        /// Wraps LeggiFasceDisponibili2 in a Polly retry and returns its list, or null when every
        /// attempt failed.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili(DateTime Data, Postazione postazione)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceDisponibili");
            ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare = new ObservableCollection<FasciaConNPostazioni>();

            #region PROVE A RILEGGERE 2
            // Makes the first call plus up to five retries on web, HTTP or timeout errors, waiting
            // 2, 4, 8, 16 and 32 seconds (2^attempt), so a failing read can take over a minute.
            // ExecuteAndCaptureAsync returns a PolicyResult instead of throwing, and its Result is
            // null when the call did not succeed.
            ListaDaVisualizzare = (await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, // 5 attempts
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) // exponential backoff
                )
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiFasceDisponibili2(Data, postazione);
                })).Result;
            #endregion

            return ListaDaVisualizzare;
        }
        /// <summary>
        /// Posts the slot query for one day and one workstation. A failure is thrown to the retry
        /// policy, which gives null once it gives up; so does this method when the server's error
        /// text comes back, and the caller treats null like a full day.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2(DateTime Data, Postazione postazione)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceDisponibili2");
            // IsWaiting goes up for the request and comes down before any rethrow, so each retry
            // toggles it again.
            IsWaiting = true;
            string risultato = "";
            Exception error = null;

            try
            {

                using HttpClient client = new HttpClient();
                string url = "https://booking-api.example/api/ChiediFascieDisponibili";
                // The function key for this URL is fetched on every call and sent in the
                // x-functions-key header.
                var authHeaderValue = await LeggiInformazioniMancanti.RecuperaKey(url);
                client.DefaultRequestHeaders.Add("x-functions-key", authHeaderValue);

                var param = new Dictionary<string, string>();
                param.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                StringBuilder sb = new StringBuilder();
                // Joins the service IDs with pipes and then drops the trailing pipe: IDs 4 and 7
                // give 4|7| and then 4|7. This needs at least one service, which InitializeAsync
                // checks before any read.
                ElencoPrestazioni.Select(s => new { ID = s.ID }).ToList().ForEach(s => sb.Append(s.ID.ToString() + "|"));
                sb.Remove(sb.Length - 1, 1);
                param.Add("prestazioni", sb.ToString());
                // The chosen day and the current local date and time are sent as separate numeric
                // fields with no zero padding: a time of 9:05 sends oreattuale 9 and minutiattuale
                // 5.
                param.Add("giornoscelto", Data.Day.ToString());
                param.Add("mesescelto", (Data.Month).ToString());
                param.Add("annoscelto", Data.Year.ToString());
                param.Add("giornoattuale", DateTime.Now.Day.ToString());
                param.Add("meseattuale", (DateTime.Now.Month).ToString());
                param.Add("annoattuale", DateTime.Now.Year.ToString());
                param.Add("oreattuale", DateTime.Now.Hour.ToString());
                param.Add("minutiattuale", DateTime.Now.Minute.ToString());
                param.Add("id_postazione", postazione.ID.ToString());
                // The time bounds are sent only when both parsed above zero; a missing or
                // unparsable value from LeggiOrariMinMax leaves both out.
                if (orarioMin > 0 && orarioMax > 0)
                {
                    param.Add("orariomin", orarioMin.ToString());
                    param.Add("orariomax", orarioMax.ToString());
                }
                var json = JsonConvert.SerializeObject(param);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var risposta = await client.PostAsync(url, content);
                // A non-success status throws HttpRequestException, which the catch stores and
                // rethrows below so that the retry policy sees it.
                risposta.EnsureSuccessStatusCode();
                risultato = await risposta.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | ChiediFasceDisponibili | KO");
                throw error;
            }
            else
            {
                // The server's error text in the body is treated as no data rather than as an
                // exception, so it is not retried.
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    return null;
                }
                else
                {
                    ObservableCollection<FasciaConNPostazioni> _lista = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);

                    return _lista;
                }
            }
        }

        /// <summary>
        /// Finds start times at which all the selected services can run back to back on one day.
        /// When the list holds both a B and a T service it searches twice, once in the given order
        /// and once with those two swapped, and merges the results. Each candidate comes from the
        /// first service's slots and survives only if every following service has a slot starting
        /// exactly where the previous one ends.
        /// </summary>
        public async Task<ObservableCollection<FasciaConNPostazioni>> ChiediFasceDisponibiliPacchetto(DateTime Data)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | ChiediFasceDisponibiliPacchetto");
            ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
            // Only the first B and the first T are used; every other service keeps its place in
            // both orders.
            Prestazione _tempB = ElencoPrestazioni.Where(s => s.TipoBTA == "B").FirstOrDefault();
            Prestazione _tempT = ElencoPrestazioni.Where(s => s.TipoBTA == "T").FirstOrDefault();

            if (_tempB != null && _tempT != null)
            {
                int indiceB = ElencoPrestazioni.IndexOf(_tempB);
                int indiceT = ElencoPrestazioni.IndexOf(_tempT);

                ObservableCollection<FasciaConNPostazioni> _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>();
                ObservableCollection<FasciaConNPostazioni> _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>();

                #region PRIMO TENTATIVO
                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdinePredefinito);
                _listaPrimoTentativo = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, Data);
                // Every candidate starts active with empty package lists, which the chaining loop
                // fills with one entry per service.
                foreach (var singoloItemInLista in _listaPrimoTentativo)
                {
                    singoloItemInLista.Attiva = true;
                    singoloItemInLista.ID_DisponibilitaPacchetto = new List<int>();
                    singoloItemInLista.InizioMezzaFasciaPacchetto = new List<bool>();
                }

                TimeSpan fineFasciaPrecedente = new TimeSpan(0, 0, 0);

                #region ULTERIORI PRESTAZIONI
                foreach (FasciaConNPostazioni itemF in _listaPrimoTentativo)
                {
                    // End of the first service: for a 09:00 slot and NMinuti 30, the next service
                    // has to start at 09:30.
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);


                    // Services after the first are read for each candidate through the five-minute
                    // cache in LeggiFasceDisponibiliPacchetto1, so a repeated read of the same
                    // service with a non-empty result does not go to the network again.
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        // A positive ID is a real service whose slot has to start exactly at
                        // fineFasciaPrecedente; the first miss marks the candidate inactive and
                        // stops checking it.
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            ObservableCollection<FasciaConNPostazioni> _lista = new ObservableCollection<FasciaConNPostazioni>();
                            _lista = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID,
                                ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, Data);
                            FasciaConNPostazioni temp = _lista.Where(s => s.Inizio == fineFasciaPrecedente).FirstOrDefault();

                            if (temp == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            else
                            {
                                fineFasciaPrecedente = temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(temp.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(temp.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            // A zero or negative ID is a gap of that many minutes and needs no
                            // request. ID -15 after a service ending at 09:30 moves the next
                            // required start to 09:45, and the 0 and false entries keep the
                            // package lists at one entry per service.
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> l = new List<int>();
                            l.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(l);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                } 
                #endregion

                // Keeps only the candidates whose whole chain matched.
                _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo.Where(p => p.Attiva));
                #endregion

                #region SECONDO TENTATIVO
                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdineInverso);
                // Swaps B and T in place in ElencoPrestazioni for the second search; the original
                // order is put back at the end of this region.
                ElencoPrestazioni[indiceB] = _tempT;
                ElencoPrestazioni[indiceT] = _tempB;

                _listaSecondoTentativo = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, Data);
                foreach (var singoloItemInLista in _listaSecondoTentativo)
                {
                    singoloItemInLista.Attiva = true;
                    singoloItemInLista.ID_DisponibilitaPacchetto = new List<int>();
                    singoloItemInLista.InizioMezzaFasciaPacchetto = new List<bool>();
                    // Each reversed-order slot keeps a copy of the swapped order, which DoChips
                    // adopts if this slot is picked.
                    singoloItemInLista.ElencoPrestazioni = new ObservableCollection<Prestazione>(ElencoPrestazioni);
                }

                fineFasciaPrecedente = new TimeSpan(0, 0, 0);
                foreach (FasciaConNPostazioni itemF in _listaSecondoTentativo)
                {
                    // Same chaining as the first search, now driven by the swapped order.
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);

                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            ObservableCollection<FasciaConNPostazioni> _lista = new ObservableCollection<FasciaConNPostazioni>();
                            _lista = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, Data);
                            FasciaConNPostazioni temp = _lista.Where(s => s.Inizio == fineFasciaPrecedente).FirstOrDefault();

                            if (temp == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            else
                            {
                                fineFasciaPrecedente = temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(temp.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(temp.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> l = new List<int>();
                            l.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(l);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }

                    }
                }

                _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaSecondoTentativo.Where(p => p.Attiva));
                // Restores the original order, so ElencoPrestazioni is unchanged once the method
                // returns.
                ElencoPrestazioni[indiceB] = _tempB;
                ElencoPrestazioni[indiceT] = _tempT;
                #endregion

                // Merges both result sets with Union, which drops entries that are equal under the
                // default equality of FasciaConNPostazioni, and sorts them by start time.
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(
                    _listaPrimoTentativo.Union(_listaSecondoTentativo).ToList().OrderBy(temp => temp.Inizio));
                

            }
            else
            {
                // Without a B and T pair, only the given order is searched, with the same chaining
                // as above.
                TimeSpan fineFasciaPrecedente = new TimeSpan(0, 0, 0);

                ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, Data);
                foreach (var singoloItemInLista in ListaDaVisualizzareCompleta)
                {
                    singoloItemInLista.Attiva = true;
                    singoloItemInLista.ID_DisponibilitaPacchetto = new List<int>();
                    singoloItemInLista.InizioMezzaFasciaPacchetto = new List<bool>();
                }

                foreach (FasciaConNPostazioni itemF in ListaDaVisualizzareCompleta)
                {
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);

                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            ObservableCollection<FasciaConNPostazioni> _lista = new ObservableCollection<FasciaConNPostazioni>();
                            _lista = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, Data);
                            FasciaConNPostazioni temp = _lista.Where(s => s.Inizio == fineFasciaPrecedente).FirstOrDefault();

                            if (temp == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            else
                            {
                                fineFasciaPrecedente = temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(temp.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(temp.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> l = new List<int>();
                            l.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(l);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }

                // Keeps only the candidates whose whole chain matched.
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Attiva));
            }

            return ListaDaVisualizzareCompleta;
        }

        /// <summary>
        /// Reads one service's slots for one workstation and day through MonkeyCache's Barrel,
        /// falling back to a retried network read.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto1(int id_prestazione, int id_postazione, DateTime Data)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceDisponibiliPacchetto1");
            // Key example: service 12 at workstation 3 gives LeggiFasceDisponibiliPacchetto, then
            // the day as yyyyMMdd, then 12 and 3, all joined by pipes.
            string key = "LeggiFasceDisponibiliPacchetto|" + Data.ToString("yyyyMMdd") + "|" + id_prestazione.ToString() + "|" + id_postazione.ToString();
            ObservableCollection<FasciaConNPostazioni> _lista = new ObservableCollection<FasciaConNPostazioni>();

            // Offline, any cached copy is used even if it has expired; online, only an unexpired
            // copy is used, and otherwise the network is read.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
            }
            else
            {
                if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
                }
                else
                {
                    _lista = (await Policy
                        .Handle<WebException>()
                        .Or<HttpRequestException>()
                        .Or<TimeoutException>()
                        .WaitAndRetryAsync(5, // 5 attempts
                            retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) // exponential backoff
                        )
                        .ExecuteAndCaptureAsync(async () =>
                        {
                            return await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione, Data);

                        })).Result;

                    // Only non-empty results are cached, for five minutes, so an empty or failed
                    // read is tried again on the next call.
                    if (_lista != null && _lista.Count > 0)
                    {
                        Barrel.Current.Add(key: key, data: _lista, expireIn: TimeSpan.FromMinutes(5));
                    }

                    // The key is tracked even when nothing was stored, so DoChips empties every
                    // key this page touched.
                    if(!_elencoKeyPacchettoDaCancellare.Contains(key))
                    {
                        _elencoKeyPacchettoDaCancellare.Add(key);
                    }
                    // Never returns null, so callers can run Where on the result without a check.
                    return _lista ?? new ObservableCollection<FasciaConNPostazioni>();
                }
            }
        }
        /// <summary>
        /// Same request as LeggiFasceDisponibili2 but for a single service ID, without the time
        /// bounds and without raising IsWaiting.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione, int id_postazione, DateTime Data)
        { 

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceDisponibiliPacchetto2");
            string risultato = "";
            Exception error = null;

            try
            {

                using HttpClient client = new HttpClient();
                string url = "https://booking-api.example/api/ChiediFascieDisponibili";
                var authHeaderValue = await LeggiInformazioniMancanti.RecuperaKey(url);
                client.DefaultRequestHeaders.Add("x-functions-key", authHeaderValue);

                var param = new Dictionary<string, string>();
                param.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                param.Add("id_prestazione", id_prestazione.ToString());
                param.Add("giornoscelto", Data.Day.ToString());
                param.Add("mesescelto", (Data.Month).ToString());
                param.Add("annoscelto", Data.Year.ToString());
                param.Add("giornoattuale", DateTime.Now.Day.ToString());
                param.Add("meseattuale", (DateTime.Now.Month).ToString());
                param.Add("annoattuale", DateTime.Now.Year.ToString());
                param.Add("oreattuale", DateTime.Now.Hour.ToString());
                param.Add("minutiattuale", DateTime.Now.Minute.ToString());
                param.Add("id_postazione", id_postazione.ToString());
                var json = JsonConvert.SerializeObject(param);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var risposta = await client.PostAsync(url, content);
                risposta.EnsureSuccessStatusCode();
                risultato = await risposta.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                // The stored exception is rethrown so the retry policy in
                // LeggiFasceDisponibiliPacchetto1 can decide whether to try again.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | ChiediFasceDisponibili | KO");
                throw error;
            }
            else
            {
                // The server's error text becomes null, which LeggiFasceDisponibiliPacchetto1
                // neither caches nor passes on as null.
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    return null;
                }
                else
                {
                    ObservableCollection<FasciaConNPostazioni> _lista = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);

                    return _lista;
                }
            }
        }

        /// <summary>
        /// Wraps LeggiFasceOccupate2 in the same retry as LeggiFasceDisponibili; Result is null
        /// once every attempt has failed.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate(DateTime Data)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare = new ObservableCollection<FasciaConNPostazioni>();

            #region PROVE A RILEGGERE 2
            ListaDaVisualizzare = (await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, // 5 attempts
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) // exponential backoff
                )
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiFasceOccupate2(Data);
                })).Result;
            #endregion

            return ListaDaVisualizzare;
        }
        /// <summary>
        /// Posts the slot query to the same endpoint with occupate set and no workstation ID or
        /// time bounds, and returns the parsed list for SeSiLibera.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2(DateTime Data)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceOccupate2");
            IsWaiting = true;
            string risultato = "";
            Exception error = null;

            try
            {

                using HttpClient client = new HttpClient();
                string url = "https://booking-api.example/api/ChiediFascieDisponibili";
                var authHeaderValue = await LeggiInformazioniMancanti.RecuperaKey(url);
                client.DefaultRequestHeaders.Add("x-functions-key", authHeaderValue);

                var param = new Dictionary<string, string>();
                param.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                StringBuilder sb = new StringBuilder();
                ElencoPrestazioni.Select(s => new { ID = s.ID }).ToList().ForEach(s => sb.Append(s.ID.ToString() + "|"));
                sb.Remove(sb.Length - 1, 1);
                param.Add("prestazioni", sb.ToString());
                param.Add("giornoscelto", Data.Day.ToString());
                param.Add("mesescelto", (Data.Month).ToString());
                param.Add("annoscelto", Data.Year.ToString());
                param.Add("giornoattuale", DateTime.Now.Day.ToString());
                param.Add("meseattuale", (DateTime.Now.Month).ToString());
                param.Add("annoattuale", DateTime.Now.Year.ToString());
                param.Add("oreattuale", DateTime.Now.Hour.ToString());
                param.Add("minutiattuale", DateTime.Now.Minute.ToString());
                // This flag, together with the missing id_postazione and time bounds, is what sets
                // this request apart from the one in LeggiFasceDisponibili2.
                param.Add("occupate", "X");
                var json = JsonConvert.SerializeObject(param);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var risposta = await client.PostAsync(url, content);
                risposta.EnsureSuccessStatusCode();
                risultato = await risposta.Content.ReadAsStringAsync();

            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaQuando4 | LeggiFasceOccupate2 | KO");
                // Rethrown so the retry policy in LeggiFasceOccupate sees the failure.
                throw error;
            }
            else
            {

                ObservableCollection<FasciaConNPostazioni> _lista = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);

                return _lista;

            }
        }

        /// <summary>
        /// Shows a one-second toast with black text on the app's PrimaryColor resource, converted
        /// from a Xamarin.Forms Color to the System.Drawing.Color that Acr.UserDialogs takes.
        /// </summary>
        private static void Toast(string Testo)
        {
            var toastConfig = new ToastConfig(Testo);
            toastConfig.SetDuration(1000);
            toastConfig.MessageTextColor = System.Drawing.Color.Black;
            toastConfig.SetBackgroundColor((System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"]);
            UserDialogs.Instance.Toast(toastConfig);
        }

        /// <summary>
        /// Runs the countdown shown on the page and reloads the list each time it reaches zero; it
        /// is called only when TimerIsActive is true.
        /// </summary>
        private void StartTimerRefresh()
        {
            if (!_stopwatchRefresh.IsRunning)
            {
                _stopwatchRefresh.Start(); //avvio stopwatch
                TimerTextColor = Color.FromHex("#FFFFFF");

                // Ticks every 100 ms, so the whole-second display changes close to on time.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    // Example: _nSeconds 30 and 26.4 s elapsed give Time 3, which is below 6, so
                    // the text turns red for the last seconds.
                    Time = _nSeconds - (int)_stopwatchRefresh.Elapsed.TotalSeconds;
                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }

                    if (Time == 0)
                    {
                        // At zero the colours reset, the stopwatch restarts from 0 so the next
                        // tick shows the full count again, and the list reloads without waiting
                        // for the result.
                        TimerTextColor = Color.FromHex("#FFFFFF");
                        ColoreTestoTimer = Color.Black;
                        IsVisibleClockBlack = true;
                        _stopwatchRefresh.Restart();
                        DoRileggi();
                        return true;
                    }

                    // Returns false once SeSiLibera, GoBack or DoChips has stopped the stopwatch,
                    // which ends this timer.
                    if (!_stopwatchRefresh.IsRunning)
                    {
                        return false;
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Reads the barber's settings and the navigation parameters, loads the starting days,
        /// joins the chat channels, and starts the countdown if one is set.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // The barber's countdown setting in seconds; 0 leaves TimerIsActive false and
            // _stopwatchRefresh null.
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

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }

            // The step list is indexed with App.NStepPrenotazione further down, so it has to be
            // present even though this check treats it as optional.
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }

            // The services and the client ID are required, and the services list must not be
            // empty. Otherwise the page goes back before any read, which keeps every [0] access
            // and the pipe join in the reads valid.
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

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            // Marks the current step as active with PrimaryColor and full opacity; GoBack and
            // DoChips dim it again when leaving.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";  //Ora
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1; //Ora

            // Expects min|max. Example: 480|1200 sets orarioMin 480 and orarioMax 1200. A value
            // with no pipe leaves both at 0, and an unparsable part becomes 0, which keeps the
            // bounds out of the slot query.
            string timeMinMax = await LeggiInformazioniMancanti.LeggiOrariMinMax();
            if (timeMinMax.Contains("|"))
            {
                var arrTimeMinMax = timeMinMax.Split(new Char[] { '|' });
                if (arrTimeMinMax.Length >= 1)
                {
                    int.TryParse(arrTimeMinMax[0], out int newIntMin);
                    orarioMin = newIntMin;
                }

                if (arrTimeMinMax.Length >= 2)
                {
                    int.TryParse(arrTimeMinMax[1], out int newIntMax);
                    orarioMax = newIntMax;
                }

            }

            // Starts with today and the next two days, the range that ChiediFasceDisponibili
            // labels with the Oggi, Domani and Dopodomani resources.
            nGiorniIniziali = 3;
            for (int i = 0; i < nGiorniIniziali; i++)
            {
                elencoDate.Add(DateTime.Today.AddDays(i));
            }

            // Rows for all the starting days are read before the chat connection is opened and the
            // day channels are joined.
            await LeggiElenco();

            await service.InitAsync(App.GUID_ClienteNeutro);

            string channelName = "";
            // Joins one channel per loaded day, named as in LeggiStatoConnessione; the joins are
            // not awaited, so the loader can close before they finish.
            foreach (var singolaData in elencoDate)
            {
                channelName = App.GUID_Barbiere + "|" + singolaData.ToString("yyyyMMdd");
                var cm = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, channelName);
                _ = service.JoinChannelAsync(cm);
            }

            Hide();

            // The countdown starts only after the first load, so its first reload comes a full
            // period after the rows appear.
            if (TimerIsActive)
            {
                StartTimerRefresh();
            }
        }

        /// <summary>
        /// Both loader calls go to the platform's ILoaderInterface registered with
        /// DependencyService; the text passed on is an empty string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<Helpers.ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            DependencyService.Get<Helpers.ILoaderInterface>().Hide();
        }

        public bool IsVisibleRight
        {
            get { return isVisibleRight; }
            set
            {
                SetProperty(ref isVisibleRight, value);
            }
        }
        public bool IsVisibleLeft
        {
            get { return isVisibleLeft; }
            set
            {
                SetProperty(ref isVisibleLeft, value);
            }
        }

        public bool IsVisibleConnessioneSignalR
        {
            get { return isVisibleConnessioneSignalR; }
            set
            {
                SetProperty(ref isVisibleConnessioneSignalR, value);
            }
        }

        public Color ConnessioneSignalRColor
        {
            get { return connessioneSignalRColor; }
            set
            {
                SetProperty(ref connessioneSignalRColor, value);
            }
        }

        /// <summary>
        /// True only when the barber's countdown is non-zero; it guards every use of
        /// _stopwatchRefresh.
        /// </summary>
        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set
            {
                SetProperty(ref _timerIsActive, value);
            }
        }

        /// <summary>
        /// Exposes the static stopwatch; setting it replaces the one shared by every instance and
        /// by the poll timer.
        /// </summary>
        public Stopwatch Stopwatch
        {
            get { return _stopwatch; }
            set { SetProperty(ref _stopwatch, value); }
        }

        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set { SetProperty(ref _timerTextColor, value); }
        }

        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set { SetProperty(ref _coloreTestoTimer, value); }
        }

        /// <summary>
        /// Seconds left before the next automatic reload, updated by StartTimerRefresh.
        /// </summary>
        public int Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set
            {
                SetProperty(ref _isVisibleClockBlack, value);
            }
        }

        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }

        /// <summary>
        /// Raised by LeggiFasceDisponibili2 and LeggiFasceOccupate2 for the length of each request.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
    }
}
