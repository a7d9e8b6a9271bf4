/*
 * Shows free booking times for a window of three consecutive days, lets the user slide that window
 * by one day, and leads on to confirmation, back to the previous step, or a popup for times that
 * may free up. InitializeAsync reads the navigation parameters and loads the three days in
 * parallel. It uses either the single-request path (ChiediFasceDisponibili) or the package path
 * (ChiediFasceDisponibiliPacchetto), which chains one request per service, and then joins one chat
 * channel per shown date. elencoDate is the shared state: its indexes 0, 1 and 2 match the Data1,
 * Data2 and Data3 lists, labels and visibility flags, and the arrow, reload and chip code all read
 * it. Channel messages and an optional countdown both start DoRileggi, while the back, chip and
 * popup actions first stop the stopwatches that keep both timers alive and then disconnect the
 * chat service.
 */
using Polly;
using Acr.UserDialogs;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using MonkeyCache.FileStore;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TheChat.Core;
using TheChat.Core.EventHandlers;
using TheChat.Core.Services;
using TheChat.Messages;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.Http.Headers;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements ILoaderInterface itself through Show and Hide, which forward to the platform
    /// loader, and IInitializeAsync, through which Prism hands over the booking parameters.
    /// </summary>
    public class PrenotaQuando2ViewModel : ChildBaseViewModel, IInitializeAsync, ObneLin.Helpers.ILoaderInterface

    {
        #region Private Members
        /// <summary>
        /// Static, so every instance shares it. While it runs, the one-second connection poll keeps
        /// ticking, and SignalRExit stops it to end that poll.
        /// </summary>
        private static Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Drives the optional reload countdown. It stays null unless InitializeAsync reads a
        /// nonzero timer value, which is why every Stop call on it is guarded by TimerIsActive.
        /// </summary>
        private Stopwatch _stopwatchRefresh;
        public INavigationService _navigationService;
        /// <summary>
        /// Services being booked, in the order the availability chains follow. Index 0 picks the
        /// loading path and is passed on to the next pages, and InitializeAsync goes back when the
        /// list arrives empty.
        /// </summary>
        public ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        public bool _iswaiting;
        public bool _timerIsActive;
        public bool _isVisibleClockBlack;

        public bool isVisibleConnessioneSignalR;
        public bool isVisibleLeft;
        public bool isVisibleRight;

        public bool isVisibleData1ScrollView;
        public bool isVisibleData2ScrollView;
        public bool isVisibleData3ScrollView;
        public bool isVisibleSeSiLibera1;
        public bool isVisibleSeSiLibera2;
        public bool isVisibleSeSiLibera3;
        public bool isVisibleNoDisponibilita1;
        public bool isVisibleNoDisponibilita2;
        public bool isVisibleNoDisponibilita3;
        /// <summary>
        /// Sent in every availability request and passed to every following page; InitializeAsync
        /// goes back when the parameter is missing.
        /// </summary>
        public int _ID_ClienteCheStaPrenotando;
        public int _time;
        public int _timerValue;
        /// <summary>
        /// Length in seconds of one countdown period, copied from the timer value that
        /// InitializeAsync reads.
        /// </summary>
        public int _nSeconds;
        /// <summary>
        /// Number of columns. The constructor fills elencoDate with this many days, but the
        /// three-way switches, the Data1 to Data3 properties and results[0..2] all expect exactly
        /// three.
        /// </summary>
        public int nGiorniMax;
        /// <summary>
        /// Optional hour bounds parsed in InitializeAsync; LeggiFasceDisponibili2 sends them only
        /// when both are above zero.
        /// </summary>
        public int orarioMin;
        public int orarioMax;

        /// <summary>
        /// Barrel keys written by LeggiFasceDisponibiliPacchetto1, kept without duplicates so
        /// DoChips can empty each of them before leaving.
        /// </summary>
        List<string> _elencoKeyPacchettoDaCancellare = new List<string>();

        /// <summary>
        /// Has a count of one, so it works as an async lock around the B/T reordering in
        /// ChiediFasceDisponibiliPacchetto.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _semaforoPacchetto = new System.Threading.SemaphoreSlim(1, 1);

        public string _Nome_ClienteCheStaPrenotando;
        public string data1Descrizione;
        public string data2Descrizione;
        public string data3Descrizione;

        /// <summary>
        /// Progress steps shown in the header. Index App.NStepPrenotazione is the step this page
        /// owns; it is highlighted on entry, reset by GoBack and filled in by DoChips.
        /// </summary>
        ObservableCollection<Step> _listaStepsDaVisualizzare;

        /// <summary>
        /// The dates of the three columns, always consecutive and ascending. Index 0 feeds Data1,
        /// index 2 feeds Data3, and channel names are built from these dates.
        /// </summary>
        List<DateTime> elencoDate = new List<DateTime>();
        public Color _timerTextColor;
        public Color _coloreTestoTimer;


        /// <summary>
        /// Slots per column as the loaders return them. On the single-request path this may be null
        /// after a failed read or an error reply from the server.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> data1ListaDisponibili;
        private ObservableCollection<FasciaConNPostazioni> data2ListaDisponibili;
        private ObservableCollection<FasciaConNPostazioni> data3ListaDisponibili;

        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();

        /// <summary>
        /// When set, its ID narrows the single-request search, and GoBack and DoChips pass it to
        /// the next page.
        /// </summary>
        private Postazione postazioneScelta;

        private Prism.Commands.DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        private Prism.Commands.DelegateCommand<FasciaConNPostazioni> _selItem2Command;
        private Prism.Commands.DelegateCommand<FasciaConNPostazioni> _selItem3Command;
        #endregion

        #region Public Commands
        /// <summary>
        /// Each of these getters builds a new DelegateCommand on every read, unlike the chip
        /// commands below, which are created once and then reused.
        /// </summary>
        public DelegateCommand SeSiLibera1Command => new DelegateCommand(DoSeSiLibera1);
        public DelegateCommand SeSiLibera2Command => new DelegateCommand(DoSeSiLibera2);
        public DelegateCommand SeSiLibera3Command => new DelegateCommand(DoSeSiLibera3);
        public DelegateCommand RightCommand => new DelegateCommand(GoRight);
        public DelegateCommand LeftCommand => new DelegateCommand(GoLeft);
        /// <summary>
        /// Created on first read and kept in the _selItem fields; the parameter is the tapped slot
        /// in that column.
        /// </summary>
        public DelegateCommand <FasciaConNPostazioni> Chips1Command => _selItemCommand ?? (_selItemCommand = new Prism.Commands.DelegateCommand<FasciaConNPostazioni>(Chips1));
        public DelegateCommand <FasciaConNPostazioni> Chips2Command => _selItem2Command ?? (_selItem2Command = new Prism.Commands.DelegateCommand<FasciaConNPostazioni>(Chips2));
        public DelegateCommand<FasciaConNPostazioni> Chips3Command => _selItem3Command ?? (_selItem3Command = new Prism.Commands.DelegateCommand<FasciaConNPostazioni>(Chips3));
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

     

        #endregion

        #region SignalR


        /// <summary>
        /// Chat client created by each constructor. Its OnReceivedMessage event starts reloads, and
        /// LeggiStatoConnessione polls its connection state once a second.
        /// </summary>
        private static ChatService service;

        /// <summary>
        /// For each column, ChiediFasceDisponibili leaves exactly one of three flags true: the slot
        /// scroll view, the SeSiLibera prompt when ContaDisponibilita returns true, or the
        /// NoDisponibilita text when it returns false. GoLeft and GoRight move each triple as a
        /// unit.
        /// </summary>
        public bool IsVisibleNoDisponibilita3
        {
            get
            {
                return isVisibleNoDisponibilita3;
            }

            set
            {
                SetProperty(ref isVisibleNoDisponibilita3, value);
            }
        }

        public bool IsVisibleNoDisponibilita2
        {
            get
            {
                return isVisibleNoDisponibilita2;
            }

            set
            {
                SetProperty(ref isVisibleNoDisponibilita2, value);
            }
        }

        public bool IsVisibleNoDisponibilita1
        {
            get
            {
                return isVisibleNoDisponibilita1;
            }

            set
            {
                SetProperty(ref isVisibleNoDisponibilita1, value);
            }
        }

 

        public bool IsVisibleSeSiLibera3
        {
            get
            {
                return isVisibleSeSiLibera3;
            }

            set
            {
                SetProperty(ref isVisibleSeSiLibera3, value);
            }
        }

        public bool IsVisibleSeSiLibera2
        {
            get
            {
                return isVisibleSeSiLibera2;
            }

            set
            {
                SetProperty(ref isVisibleSeSiLibera2, value);
            }
        }

        public bool IsVisibleSeSiLibera1
        {
            get
            {
                return isVisibleSeSiLibera1;
            }

            set
            {
                SetProperty(ref isVisibleSeSiLibera1, value);
            }
        }


        public bool IsVisibleData3ScrollView
        {
            get
            {
                return isVisibleData3ScrollView;
            }

            set
            {
                SetProperty(ref isVisibleData3ScrollView, value);
            }
        }

        public bool IsVisibleData2ScrollView
        {
            get
            {
                return isVisibleData2ScrollView;
            }

            set
            {
                SetProperty(ref isVisibleData2ScrollView, value);
            }
        }

        public bool IsVisibleData1ScrollView
        {
            get
            {
                return isVisibleData1ScrollView;
            }

            set
            {
                SetProperty(ref isVisibleData1ScrollView, value);
            }
        }

        /// <summary>
        /// Set to true by the constructor and not changed in this class. IsVisibleLeft is false
        /// exactly when the window starts today.
        /// </summary>
        public bool IsVisibleRight
        {
            get
            {
                return isVisibleRight;
            }

            set
            {
                SetProperty(ref isVisibleRight, value);
            }
        }

        public bool IsVisibleLeft
        {
            get
            {
                return isVisibleLeft;
            }

            set
            {
                SetProperty(ref isVisibleLeft, value);
            }
        }

        /// <summary>
        /// Indicator driven by LeggiStatoConnessione: the color follows the service state, and
        /// IsVisibleConnessioneSignalR flips each second so the indicator blinks.
        /// </summary>
        Color connessioneSignalRColor;
        public bool IsVisibleConnessioneSignalR
        {
            get
            {
                return isVisibleConnessioneSignalR;
            }

            set
            {
                SetProperty(ref isVisibleConnessioneSignalR, value);
            }
        }

         public Color ConnessioneSignalRColor
        {
            get
            {
                return connessioneSignalRColor;
            }

            set
            {
                SetProperty(ref connessioneSignalRColor, value);
            }
        }

        public ObservableCollection<FasciaConNPostazioni> Data1ListaDisponibili
        {
            get
            {
                return data1ListaDisponibili;
            }

            set
            {
                SetProperty(ref data1ListaDisponibili, value);
            }
        }

        public ObservableCollection<FasciaConNPostazioni> Data2ListaDisponibili
        {
            get
            {
                return data2ListaDisponibili;
            }

            set
            {
                SetProperty(ref data2ListaDisponibili, value);
            }
        }

        public ObservableCollection<FasciaConNPostazioni> Data3ListaDisponibili
        {
            get
            {
                return data3ListaDisponibili;
            }

            set
            {
                SetProperty(ref data3ListaDisponibili, value);
            }
        }

        /// <summary>
        /// Column labels, rebuilt by AssegnaDescrizioneDate after construction and after each
        /// window shift.
        /// </summary>
        public string Data1Descrizione
        {
            get
            {
                return data1Descrizione;
            }

            set
            {
                SetProperty(ref data1Descrizione, value);
            }
        }

        public string Data2Descrizione
        {
            get
            {
                return data2Descrizione;
            }

            set
            {
                SetProperty(ref data2Descrizione, value);
            }
        }

        public string Data3Descrizione
        {
            get
            {
                return data3Descrizione;
            }

            set
            {
                SetProperty(ref data3Descrizione, value);
            }
        }
        #endregion


        #region Timer
        /// <summary>
        /// True only when InitializeAsync reads a nonzero countdown value; it guards every use of
        /// _stopwatchRefresh.
        /// </summary>
        public bool TimerIsActive
        {
            get
            {
                return _timerIsActive;
            }

            set
            {
                SetProperty(ref _timerIsActive, value);
            }
        }

        /// <summary>
        /// Exposes the static connection stopwatch, so a new value replaces it for every instance.
        /// </summary>
        public Stopwatch Stopwatch
        {
            get
            {
                return _stopwatch;
            }

            set
            {
                SetProperty(ref _stopwatch, value);
            }
        }

        /// <summary>
        /// InitializeAsync starts it transparent to hide the count; StartTimerRefresh sets it to
        /// white at the start and on each reset, and to red below six seconds.
        /// </summary>
        public Color TimerTextColor
        {
            get
            {
                return _timerTextColor;
            }

            set
            {
                SetProperty(ref _timerTextColor, value);
            }
        }

        public Color ColoreTestoTimer
        {
            get
            {
                return _coloreTestoTimer;
            }

            set
            {
                SetProperty(ref _coloreTestoTimer, value);
            }
        }

        /// <summary>
        /// Seconds left in the current countdown period; StartTimerRefresh recomputes it every 100
        /// ms from _nSeconds.
        /// </summary>
        public int Time
        {
            get
            {
                return _time;
            }

            set
            {
                SetProperty(ref _time, value);
            }
        }

        public bool IsVisibleClockBlack
        {
            get
            {
                return _isVisibleClockBlack;
            }

            set
            {
                SetProperty(ref _isVisibleClockBlack, value);
            }
        }
        #endregion

        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get
            {
                return _listaStepsDaVisualizzare;
            }

            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }

        /// <summary>
        /// Raised around the single-request and occupied-slot HTTP calls; the per-service package
        /// requests do not touch it.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }
        #region Constructor
        /// <summary>
        /// The window starts today, so the left arrow is hidden. The chat service is created and
        /// subscribed here, but no channel is joined until InitializeAsync has loaded the slots.
        /// </summary>
        public PrenotaQuando2ViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            IsVisibleLeft = false;
            IsVisibleRight = true;

            nGiorniMax = 3;

            // With nGiorniMax 3 this gives today, today plus one and today plus two, each at
            // midnight, so the equality checks against DateTime.Today elsewhere match.
            for (var c = 0; c < nGiorniMax; c++)
            {
                elencoDate.Add(DateTime.Today.AddDays(c));
            }

            // AssegnaDescrizioneDate never awaits, so it runs to completion here and the labels
            // are set before the constructor returns.
            AssegnaDescrizioneDate();

            service = new ChatService();
            service.OnReceivedMessage += Service_OnReceivedMessage;


            StartTimer();
        }

        /// <summary>
        /// Starts the one-second connection poll only when the shared stopwatch is idle. The
        /// callback returns false once the stopwatch stops, which ends the Device timer, so
        /// stopping _stopwatch is the only thing that ends this loop. Because the stopwatch is
        /// static, no new timer starts while another instance's poll is still running.
        /// </summary>
        private void StartTimer()
        {
            if (_stopwatch.IsRunning == false)
            {
                _stopwatch.Start();

                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    // The check is started without being awaited, so each tick returns at once and
                    // whether the timer continues depends only on the stopwatch.
                    LeggiStatoConnessione();
                   
                   
                    if (_stopwatch.IsRunning == false)
                    {
                        return false;
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Reads the service state, blinks the indicator and maps the state text to a color: CO,
        /// DI, CN and RC each set one color, and any other text keeps the previous one. In the DI
        /// case the service is also reconnected.
        /// </summary>
        private async Task LeggiStatoConnessione()
        {
            var stato = await service.CheckConnection();

            // Whole elapsed seconds pick the blink phase. For example, 7.4 s truncates to 7, which
            // is odd, so the indicator is hidden on this tick.
            if ((int)(_stopwatch.Elapsed.TotalSeconds) % 2 == 0)
            {
                IsVisibleConnessioneSignalR = true;
            }
            else
            {
                IsVisibleConnessioneSignalR = false;
            }

            switch (stato.ToString())
            {
                case "CO":
                    ConnessioneSignalRColor = Color.Green;
                    break;
                case "DI":
                    ConnessioneSignalRColor = Color.Red;
                    // Once SignalRExit has stopped the stopwatch, a check that is still pending
                    // and sees DI must not reconnect, so the rejoin below is skipped.
                    if (!_stopwatch.IsRunning) break;
                    await service.InitAsync(App.GUID_ClienteNeutro);

                    // A fresh connection has no channels, so every shown date is joined again,
                    // using the same App.GUID_Barbiere plus yyyyMMdd names as the rest of the
                    // class.
                    foreach (var singolaData in elencoDate)
                    {
                        var ChanelName = App.GUID_Barbiere + "|" + singolaData.ToString("yyyyMMdd");

                        var userConnectedMsg = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, ChanelName);


                        await service.JoinChannelAsync(userConnectedMsg);
                    }

                    break;
                case "CN":
                    ConnessioneSignalRColor = Color.Yellow;
                    break;
                case "RC":
                    ConnessioneSignalRColor = Color.Orange;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Stopping _stopwatch first ends the connection poll and blocks the DI reconnect in
        /// LeggiStatoConnessione; the disconnect is then started.
        /// </summary>
        async Task SignalRExit()
        {
            _stopwatch.Stop();
            service.DisconnectAsync();
        }

        /// <summary>
        /// Ignores messages whose sender is this client's own App.GUID_ClienteNeutro. Only
        /// SimpleTextMessage payloads are read, as JSON for ItemGriglia2; other message types are
        /// ignored.
        /// </summary>
        private void Service_OnReceivedMessage(object sender, MessageEventArgs e)
        {
            if (e.Message.Sender == App.GUID_ClienteNeutro) return;


            if (e.Message.TypeInfo.Name == "SimpleTextMessage")
            {
                var simpleTextMessage = e.Message as SimpleTextMessage;

                ItemGriglia2 messageChat = JsonConvert.DeserializeObject<ItemGriglia2>(simpleTextMessage.Text);

                // Only NP and CP items trigger a reload of all three columns; other item kinds do
                // nothing.
                if (messageChat.TipologiaItem == "NP" || messageChat.TipologiaItem == "CP")
                {
                    DoRileggi();
                }

            }
        }

        #endregion

        #region SePRENOTI...
        /// <summary>
        /// Each column's button passes its own entry of elencoDate, so after a shift it uses the
        /// column's current date.
        /// </summary>
        public void DoSeSiLibera1()
        {
            DoSeSiLibera(elencoDate[0]);
        }

        public void DoSeSiLibera2()
        {
            DoSeSiLibera(elencoDate[1]);
        }

        public void DoSeSiLibera3()
        {
            DoSeSiLibera(elencoDate[2]);
        }
        /// <summary>
        /// Opens the PopUpSeSiLibera popup for one date. It stops both timers, fetches that day's
        /// occupied slots and appends an AppResources.Tutte entry whose ID_Disponibilita gathers
        /// every slot's ids; for example, slots with ids [3, 4] and [9] give a final entry with [3,
        /// 4, 9].
        /// </summary>
        private async Task DoSeSiLibera(DateTime Data)
        {
            //Ferma il Timer
            if (TimerIsActive == true)
            {
                // _stopwatchRefresh exists only when the countdown is active; stopping it makes
                // the 100 ms timer return false and end.
                _stopwatchRefresh.Stop();
            }

            // Stops the connection poll and disconnects before the popup opens, so no reload or
            // reconnect runs in the background.
            SignalRExit();

            var ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();

            // If the retries run out, the wrapper returns null; an empty list is used instead, and
            // the Tutte entry then carries no ids.
            ListaDaVisualizzareCompleta = await LeggiFasceOccupate(Data) ?? new ObservableCollection<FasciaConNPostazioni>();

            var itemF = new FasciaConNPostazioni();

            itemF.Descrizione = AppResources.Tutte;

            var elencoIDDisponibilita = new List<int>();

            foreach (var singoloBlocco in ListaDaVisualizzareCompleta)
            {
                foreach (var id in singoloBlocco.ID_Disponibilita)
                {
                    elencoIDDisponibilita.Add(id);
                }

            }

            itemF.ID_Disponibilita = elencoIDDisponibilita;

            // Added last, so it follows the real slots in the list handed to the popup.
            ListaDaVisualizzareCompleta.Add(itemF);

            _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters
        {

            {"elenco", ListaDaVisualizzareCompleta},
            {"Prestazione", ElencoPrestazioni[0]},
            {"ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando }
        });

        }

        #endregion

        #region Gestione centrale delle date

        #region Sinistra
        /// <summary>
        /// Moves the window one day earlier, but never before today. For example, the window
        /// today+2 to today+4 becomes today+1 to today+3: the channel for today+4 is left, today+1
        /// is joined, and only the new first column is fetched, while the other two take over their
        /// neighbors' lists and flags.
        /// </summary>
        public async void GoLeft()
        {
            if (elencoDate[0] != DateTime.Today)
            {
                var ChanelName = App.GUID_Barbiere + "|" + elencoDate[elencoDate.Count() - 1].ToString("yyyyMMdd");

                var userConnectedMsg = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, ChanelName);


                service.LeaveChannelAsync(userConnectedMsg);

                // Works from the end so each entry copies its left neighbor's old value before
                // that neighbor is overwritten.
                for (var i = elencoDate.Count() - 1; i > 0; i--)
                {
                    elencoDate[i] = elencoDate[i - 1];
                }
                // elencoDate[1] now holds the old first date, so the new first date is the day
                // before it.
                elencoDate[0] = elencoDate[1].AddDays(-1);

                if (elencoDate[0] == DateTime.Today)
                {
                    IsVisibleLeft = false;
                }
                else
                {
                    IsVisibleLeft = true;
                }

                // Flags move the same way as the dates. Column 3 takes column 2's state before
                // column 2 takes column 1's, so nothing is lost. Column 1's flags are set only
                // when ChiediFasceDisponibili runs below; the package path leaves them as they
                // were.
                IsVisibleData3ScrollView = IsVisibleData2ScrollView;
                IsVisibleSeSiLibera3 = IsVisibleSeSiLibera2;
                IsVisibleNoDisponibilita3 = IsVisibleNoDisponibilita2;


                IsVisibleData2ScrollView = IsVisibleData1ScrollView;
                IsVisibleSeSiLibera2 = IsVisibleSeSiLibera1;
                IsVisibleNoDisponibilita2 = IsVisibleNoDisponibilita1;

                AssegnaDescrizioneDate();

                // Each copy is a new collection holding the same slot objects. Column 3 must be
                // assigned before column 2 is overwritten.
                Data3ListaDisponibili = Data2ListaDisponibili == null ? null : new ObservableCollection<FasciaConNPostazioni>(Data2ListaDisponibili);
                Data2ListaDisponibili = Data1ListaDisponibili == null ? null : new ObservableCollection<FasciaConNPostazioni>(Data1ListaDisponibili);

                // Same path choice as InitializeAsync: a first service with ID_PostazionePerRiga
                // above zero selects the package search.
                if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
                {
                    Data1ListaDisponibili = await ChiediFasceDisponibiliPacchetto(elencoDate[0]);
                }
                else
                {
                    Data1ListaDisponibili = await ChiediFasceDisponibili(elencoDate[0]);
                }

                ChanelName = App.GUID_Barbiere + "|" + elencoDate[0].ToString("yyyyMMdd");

                userConnectedMsg = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, ChanelName);

                service.JoinChannelAsync(userConnectedMsg);
            }
        }


        #endregion

        #region Destra
        /// <summary>
        /// Moves the window one day later, with no upper limit. For example, today to today+2
        /// becomes today+1 to today+3: today's channel is left, today+3 is joined, only the new
        /// last column is fetched, and the left arrow becomes visible.
        /// </summary>
        public async void GoRight()
        {

            var ChanelName = App.GUID_Barbiere + "|" + elencoDate[0].ToString("yyyyMMdd");

            var userConnectedMsg = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, ChanelName);


            service.LeaveChannelAsync(userConnectedMsg);

            // Works from the front so each entry takes its right neighbor before that neighbor
            // changes. The last date is then set to one day after the new second-to-last.
            for (var i = 0; i < elencoDate.Count() - 1; i++)
            {
                elencoDate[i] = elencoDate[i + 1];
            }
            elencoDate[elencoDate.Count() - 1] = elencoDate[elencoDate.Count() - 2].AddDays(1);

            if (elencoDate[0] == DateTime.Today)
            {
                IsVisibleLeft = false;
            }
            else
            {
                IsVisibleLeft = true;
            }

            // Column 1 takes column 2's flags, then column 2 takes column 3's. Column 3's flags
            // are set by ChiediFasceDisponibili when the fetch below uses the single-request path.
            IsVisibleData1ScrollView = IsVisibleData2ScrollView;
            IsVisibleSeSiLibera1 = IsVisibleSeSiLibera2;
            IsVisibleNoDisponibilita1 = IsVisibleNoDisponibilita2;

            IsVisibleData2ScrollView = IsVisibleData3ScrollView;
            IsVisibleSeSiLibera2 = IsVisibleSeSiLibera3;
            IsVisibleNoDisponibilita2 = IsVisibleNoDisponibilita3;

            AssegnaDescrizioneDate();

            Data1ListaDisponibili = Data2ListaDisponibili == null ? null : new ObservableCollection<FasciaConNPostazioni>(Data2ListaDisponibili);
            Data2ListaDisponibili = Data3ListaDisponibili == null ? null : new ObservableCollection<FasciaConNPostazioni>(Data3ListaDisponibili);

            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                Data3ListaDisponibili = await ChiediFasceDisponibiliPacchetto(elencoDate[elencoDate.Count() - 1]);
            }
            else
            {
                Data3ListaDisponibili = await ChiediFasceDisponibili(elencoDate[elencoDate.Count() - 1]);
            }


            ChanelName = App.GUID_Barbiere + "|" + elencoDate[elencoDate.Count() - 1].ToString("yyyyMMdd");

            userConnectedMsg = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, ChanelName);

            await service.JoinChannelAsync(userConnectedMsg);
        }


        /// <summary>
        /// Labels each column relative to today: Oggi, Domani and Dopodomani for offsets 0, 1 and
        /// 2, otherwise the short day name with day and month. That format uses the current
        /// culture, and its '/' becomes the culture's date separator. The method contains no await,
        /// so it finishes before it returns.
        /// </summary>
        private async Task AssegnaDescrizioneDate()
        {
            //Parte 1
            if (elencoDate[0] == DateTime.Today)
            {
                Data1Descrizione = AppResources.Oggi;
            }
            else if (elencoDate[0] == DateTime.Today.AddDays(1))
            {
                Data1Descrizione = AppResources.Domani;
            }
            else if (elencoDate[0] == DateTime.Today.AddDays(2))
            {
                Data1Descrizione = AppResources.Dopodomani;
            }
            else
            {
                Data1Descrizione = elencoDate[0].ToString("ddd dd/MM");
            }

            //Parte 2
            if (elencoDate[1] == DateTime.Today)
            {
                Data2Descrizione = AppResources.Oggi;
            }
            else if (elencoDate[1] == DateTime.Today.AddDays(1))
            {
                Data2Descrizione = AppResources.Domani;
            }
            else if (elencoDate[1] == DateTime.Today.AddDays(2))
            {
                Data2Descrizione = AppResources.Dopodomani;
            }
            else
            {
                Data2Descrizione = elencoDate[1].ToString("ddd dd/MM");
            }

            //Parte 3
            if (elencoDate[2] == DateTime.Today)
            {
                Data3Descrizione = AppResources.Oggi;
            }
            else if (elencoDate[2] == DateTime.Today.AddDays(1))
            {
                Data3Descrizione = AppResources.Domani;
            }
            else if (elencoDate[2] == DateTime.Today.AddDays(2))
            {
                Data3Descrizione = AppResources.Dopodomani;
            }
            else
            {
                Data3Descrizione = elencoDate[2].ToString("ddd dd/MM");
            }
        }


        #endregion
        #endregion

        #region Indietro
        /// <summary>
        /// Returns to the Prenota page. It stops both timers, resets the look of the current step
        /// and lowers App.NStepPrenotazione before passing the step list on, so that page sees its
        /// own step as current. The loader is shown and there is a 200 ms pause before navigating.
        /// </summary>
        public async void GoBack()
        {
            if (TimerIsActive == true)
            {
                _stopwatchRefresh.Stop();
            }

            SignalRExit();

            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            // Lowered only after the reset above, because the reset must target the step this page
            // owns.
            App.NStepPrenotazione--;

            NavigationParameters parameters = new NavigationParameters
            {
               {"Prestazioni", ElencoPrestazioni },
               {"ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando  },
               {"Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
               {"step", ListaStepsDaVisualizzare}
            };


            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }

            Show();

            await Task.Delay(200);
            await _navigationService.NavigateAsync("Prenota", parameters);
        }
        #endregion

        /// <summary>
        /// Reloads all three columns in parallel and assigns the results by position. It is started
        /// by NP and CP chat messages and when the countdown reaches zero, and it uses the same
        /// path choice as InitializeAsync.
        /// </summary>
        async void DoRileggi()
        {
            var tasks = new List<Task<ObservableCollection<FasciaConNPostazioni>>>();

            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                foreach (var singoloGiorno in elencoDate)
                {
                    tasks.Add(ChiediFasceDisponibiliPacchetto(singoloGiorno));
                }
            }
            else
            {
                foreach (var singoloGiorno in elencoDate)
                {
                    tasks.Add(ChiediFasceDisponibili(singoloGiorno));
                }
            }





            // Exactly three results exist, because elencoDate always holds three dates.
            ObservableCollection<FasciaConNPostazioni>[] results = await Task.WhenAll(tasks);


            Data1ListaDisponibili = results[0];
            Data2ListaDisponibili = results[1];
            Data3ListaDisponibili = results[2];
        }

        #region Chips
        /// <summary>
        /// Bound to a tapped chip in column 1; it passes that slot and the column's current date.
        /// </summary>
        public async void Chips1(FasciaConNPostazioni paramData)
        {
            DoChips(paramData, elencoDate[0]);
        }

        public async void Chips2(FasciaConNPostazioni paramData)
        {
            DoChips(paramData, elencoDate[1]);
        }

        public async void Chips3(FasciaConNPostazioni paramData)
        {
            DoChips(paramData, elencoDate[2]);
        }

        /// <summary>
        /// Moves to PrenotaConferma with the chosen slot. It stops both timers and empties every
        /// package cache entry this page created, so later visits fetch fresh data. It then writes
        /// the slot's description into the current step and advances App.NStepPrenotazione.
        /// </summary>
        private async Task DoChips(FasciaConNPostazioni paramData, DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | Chips");

            //Ferma il Timer
            if (TimerIsActive == true)
            {
                _stopwatchRefresh.Stop();
            }

            SignalRExit();

            // Only the Barrel entries are emptied; the key list itself keeps its contents for the
            // life of this instance.
            foreach (var singoloElemento in _elencoKeyPacchettoDaCancellare)
            {
                Barrel.Current.Empty(key: singoloElemento);
            }

            // The current step now shows the chosen slot at half opacity; the counter then moves
            // on to the step that PrenotaConferma will highlight.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            App.NStepPrenotazione++;

            // Slots from the reversed B/T pass carry their own service order, and this replaces
            // the list so the next page gets the services in the order that slot was built for.
            if (paramData.ElencoPrestazioni != null)
            {
                ElencoPrestazioni = new ObservableCollection<Prestazione>(paramData.ElencoPrestazioni);
            }


            NavigationParameters parameters = new NavigationParameters
            {
                {"Prestazioni", ElencoPrestazioni },
                {"Data", Data },
                {"ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando  },
                {"Fascia", paramData},
                {"Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                {"step", ListaStepsDaVisualizzare }
            };

            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }

            Show();

            await Task.Delay(200);

            _navigationService.NavigateAsync("PrenotaConferma", parameters);
        }

        #endregion

        /// <summary>
        /// Loads one day through the single-request path and sets that column's three visibility
        /// flags. The column is found with IndexOf after the request returns. If the window moved
        /// in the meantime, the flags go to the column that now shows that date, or to none (index
        /// -1) if the date has scrolled out. The list is returned as received, null included.
        /// </summary>
        public async Task<ObservableCollection<FasciaConNPostazioni>> ChiediFasceDisponibili(DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | ChiediFasceDisponibili");

            var ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();

            ListaDaVisualizzareCompleta = await LeggiFasceDisponibili(Data);

            var indice = elencoDate.ToList().IndexOf(Data);

            // Three results count as having no free slot: null, an empty list, or a single entry
            // described as NESSUN ORARIO DISPONIBILE. Each hides the scroll view and asks
            // ContaDisponibilita whether to show the SeSiLibera prompt (true) or the
            // NoDisponibilita text (false).
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count() > 0)
                {
                    if (ListaDaVisualizzareCompleta.Count() == 1)
                    {
                        // The placeholder entry is still returned and bound to the column list;
                        // only its scroll view is hidden.
                        if (ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                        {
                            //Conto quante sono le prenotazioni effettuate

                            var esistonoPrenotazioni = await LeggiInformazioniMancanti.ContaDisponibilita(Data);

                            switch (indice)
                            {
                                case 0:
                                    IsVisibleData1ScrollView = false;
                                    if (esistonoPrenotazioni == true)
                                    {
                                        IsVisibleNoDisponibilita1 = false;
                                        IsVisibleSeSiLibera1 = true;
                                    }
                                    else
                                    {
                                        IsVisibleNoDisponibilita1 = true;
                                        IsVisibleSeSiLibera1 = false;
                                    }
                                    break;
                                case 1:
                                    IsVisibleData2ScrollView = false;
                                    if (esistonoPrenotazioni == true)
                                    {
                                        IsVisibleNoDisponibilita2 = false;
                                        IsVisibleSeSiLibera2 = true;
                                    }
                                    else
                                    {
                                        IsVisibleNoDisponibilita2 = true;
                                        IsVisibleSeSiLibera2 = false;
                                    }
                                    break;
                                case 2:
                                    IsVisibleData3ScrollView = false;
                                    if (esistonoPrenotazioni == true)
                                    {
                                        IsVisibleNoDisponibilita3 = false;
                                        IsVisibleSeSiLibera3 = true;
                                    }
                                    else
                                    {
                                        IsVisibleNoDisponibilita3 = true;
                                        IsVisibleSeSiLibera3 = false;
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                        else
                        {
                            switch (indice)
                            {
                                case 0:
                                    IsVisibleData1ScrollView = true;
                                    IsVisibleNoDisponibilita1 = false;
                                    IsVisibleSeSiLibera1 = false;
                                    break;
                                case 1:
                                    IsVisibleData2ScrollView = true;
                                    IsVisibleNoDisponibilita2 = false;
                                    IsVisibleSeSiLibera2= false;
                                    break;
                                case 2:
                                    IsVisibleData3ScrollView = true;
                                    IsVisibleNoDisponibilita3 = false;
                                    IsVisibleSeSiLibera3 = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Two or more slots: the list is shown and both messages are hidden.
                        switch (indice)
                        {
                            case 0:
                                IsVisibleData1ScrollView = true;
                                IsVisibleNoDisponibilita1 = false;
                                IsVisibleSeSiLibera1 = false;
                                break;
                            case 1:
                                IsVisibleData2ScrollView = true;
                                IsVisibleNoDisponibilita2 = false;
                                IsVisibleSeSiLibera2 = false;
                                break;
                            case 2:
                                IsVisibleData3ScrollView = true;
                                IsVisibleNoDisponibilita3 = false;
                                IsVisibleSeSiLibera3 = false;
                                break;
                            default:
                                break;
                        }

                    }
                }
                else
                {
                    var esistonoPrenotazioni = await LeggiInformazioniMancanti.ContaDisponibilita(Data);

                    switch (indice)
                    {
                        case 0:
                            IsVisibleData1ScrollView = false;
                            if (esistonoPrenotazioni == true)
                            {
                                IsVisibleNoDisponibilita1 = false;
                                IsVisibleSeSiLibera1 = true;
                            }
                            else
                            {
                                IsVisibleNoDisponibilita1 = true;
                                IsVisibleSeSiLibera1 = false;
                            }
                            break;
                        case 1:
                            IsVisibleData2ScrollView = false;
                            if (esistonoPrenotazioni == true)
                            {
                                IsVisibleNoDisponibilita2 = false;
                                IsVisibleSeSiLibera2 = true;
                            }
                            else
                            {
                                IsVisibleNoDisponibilita2 = true;
                                IsVisibleSeSiLibera2 = false;
                            }
                            break;
                        case 2:
                            IsVisibleData3ScrollView = false;
                            if (esistonoPrenotazioni == true)
                            {
                                IsVisibleNoDisponibilita3 = false;
                                IsVisibleSeSiLibera3 = true;
                            }
                            else
                            {
                                IsVisibleNoDisponibilita3 = true;
                                IsVisibleSeSiLibera3 = false;
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
            else
            {
                //Conto quante sono le prenotazioni effettuate

                var esistonoPrenotazioni = await LeggiInformazioniMancanti.ContaDisponibilita(Data);



                switch (indice)
                {
                    case 0:
                        IsVisibleData1ScrollView = false;
                        if (esistonoPrenotazioni == true)
                        {
                            IsVisibleNoDisponibilita1 = false;
                            IsVisibleSeSiLibera1 = true;
                        }
                        else
                        {
                            IsVisibleNoDisponibilita1 = true;
                            IsVisibleSeSiLibera1 = false;
                        }
                        break;
                    case 1:
                        IsVisibleData2ScrollView = false;
                        if (esistonoPrenotazioni == true)
                        {
                            IsVisibleNoDisponibilita2 = false;
                            IsVisibleSeSiLibera2 = true;
                        }
                        else
                        {
                            IsVisibleNoDisponibilita2 = true;
                            IsVisibleSeSiLibera2 = false;
                        }
                        break;
                    case 2:
                        IsVisibleData3ScrollView = false;
                        if (esistonoPrenotazioni == true)
                        {
                            IsVisibleNoDisponibilita3 = false;
                            IsVisibleSeSiLibera3 = true;
                        }
                        else
                        {
                            IsVisibleNoDisponibilita3 = true;
                            IsVisibleSeSiLibera3 = false;
                        }
                        break;
                    default:
                        break;
                }
            }

            return ListaDaVisualizzareCompleta;
        }



        /// <summary>
        /// Wraps LeggiFasceDisponibili2 in the retry policy. ChiediFasceDisponibili receives null
        /// either after the retries run out or when the server replies with its error text.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili(DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceDisponibili");

            var ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();

            // Polly retries only on network and timeout exceptions, up to five times with waits of
            // 2, 4, 8, 16 and 32 seconds. LeggiFasceDisponibili2 throws its failures to this
            // policy; once it gives up the result is null.
            ListaDaVisualizzareCompleta = (await Policy.Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))) // 2, 4, 8, 16 etc
                .ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibili2(Data))).Result;

            return ListaDaVisualizzareCompleta;
        }

        /// <summary>
        /// Posts one availability request that covers all services at once. Failures are caught,
        /// IsWaiting is cleared, and the exception is thrown again so the retry policy sees it; a
        /// body that contains the server's error phrase is a normal reply and returns null without
        /// a retry.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2(DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceDisponibili2");

            IsWaiting = true;

            var risultato = "";
            Exception error = null;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = "https://booking-api.example/api/ChiediFascieDisponibili";

                    // The function key is looked up for this URL on every call, including each
                    // retry.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    // Joins the service ids with '|'. For example, ids 12 and 7 give '12|7|', and
                    // removing the last character leaves '12|7'. An empty list would make the
                    // removal throw, which InitializeAsync prevents by going back.
                    var sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { ID = s.ID })
                        .ToList().ForEach(s => { sb.Append(s.ID.ToString() + "|"); });
                    sb.Remove(sb.Length - 1, 1);

                    // The chosen date and the device's current local date and time are sent as
                    // separate numeric text fields.
                    Dictionary<string, string> values = new Dictionary<string, string>
                  {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { "prestazioni", sb.ToString() },
                        { "giornoscelto", Data.Day.ToString()},
                        { "mesescelto", Data.Month.ToString()},
                        { "annoscelto", Data.Year.ToString()},
                        { "giornoattuale", DateTime.Now.Day.ToString()},
                        { "meseattuale", DateTime.Now.Month.ToString()},
                        { "annoattuale", DateTime.Now.Year.ToString()},
                        { "oreattuale", DateTime.Now.Hour.ToString()},
                        { "minutiattuale", DateTime.Now.Minute.ToString()}
                  };

                    if (postazioneScelta != null)
                    {
                        values.Add("id_postazione", postazioneScelta.ID.ToString());
                    }

                    // Zero means unset, so if either bound parsed as 0, both are left out.
                    if (orarioMin > 0 && orarioMax > 0)
                    {
                        values.Add("orariomin", orarioMin.ToString());
                        values.Add("orariomax", orarioMax.ToString());
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(string.Format(url), content);
                    // A non-success status throws HttpRequestException, one of the types the
                    // policy retries.
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }



            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaQuando2 | ChiediFasceDisponibili | KO"); // appCenter
                // Once the retry policy gives up, null means failure. ChiediFasceDisponibili
                // handles null by hiding that day's list and showing one of the two empty-state
                // messages.
                throw error;
            }
            else
            {
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    return null;
                }
                else
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                }
            }
        }

       

        /// <summary>
        /// Finds start times at which every service can run back to back. For each slot of the
        /// first service, each following service must have a slot starting exactly when the
        /// previous one ends; otherwise the candidate is dropped. For example, a first service at
        /// 09:00 lasting 30 minutes needs the second at 09:30, and if that one lasts 20 minutes, a
        /// third must start at 09:50.
        /// </summary>
        public async Task<ObservableCollection<FasciaConNPostazioni>> ChiediFasceDisponibiliPacchetto(DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | ChiediFasceDisponibiliPacchetto");

            var ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();

            // Having both a B and a T service triggers a second pass with their positions swapped,
            // so a start time is offered if either order fits.
            var _tempB = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "B");
            var _tempT = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "T");

            if (_tempB != null && _tempT != null)
            {
                // Package searches with both orderings run one at a time, because the shared
                // list is temporarily reordered below.
                await _semaforoPacchetto.WaitAsync();
                try
                {
                // The positions are taken before the swap and reused to restore the list
                // afterwards.
                var indiceB = ElencoPrestazioni.IndexOf(_tempB);
                var indiceT = ElencoPrestazioni.IndexOf(_tempT);

                ObservableCollection<FasciaConNPostazioni> _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>();
                ObservableCollection<FasciaConNPostazioni> _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>();

                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdinePredefinito);
                _listaPrimoTentativo = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, Data);

                // Fase 01: creazione dei momenti disponibili facendo come cliente la B e poi la T
                //          soltanto quelli che verificano B + T diventano C del cliente

                foreach (var singoloItemF in _listaPrimoTentativo)
                {
                    singoloItemF.Attiva = true;
                    singoloItemF.ID_DisponibilitaPacchetto = new List<int>();
                    singoloItemF.InizioMezzaFasciaPacchetto = new List<bool>();
                }

                var fineFasciaPrecedente = new TimeSpan();

                foreach (var itemFB in _listaPrimoTentativo)
                {
                    // TimeSpan(0, 0, NMinuti, 0) means days, hours, minutes and seconds, so this
                    // adds NMinuti minutes. The three-argument form used further down, TimeSpan(0,
                    // NMinuti, 0), means hours, minutes and seconds, so it also adds minutes.
                    fineFasciaPrecedente = itemFB.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    // The package lists start with the first service's own ids and half-slot flag
                    // and gain one set of entries for each following service.
                    itemFB.ID_DisponibilitaPacchetto.AddRange(itemFB.ID_Disponibilita);
                    itemFB.InizioMezzaFasciaPacchetto.Add(itemFB.InizioMezzaFascia);

                    for (var iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            var temp = new ObservableCollection<FasciaConNPostazioni>();

                            // Every candidate repeats this lookup, but
                            // LeggiFasceDisponibiliPacchetto1 serves non-empty results from its
                            // five-minute cache after the first call. It never returns null, so
                            // FirstOrDefault can be called directly.
                            var itemT = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, Data)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);

                            // No slot at the exact expected start ends the chain; the candidate is
                            // marked inactive and filtered out below.
                            if (itemT == null)
                            {
                                itemFB.Attiva = false;
                                break;
                            }

                            fineFasciaPrecedente = itemT.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                            itemFB.ID_DisponibilitaPacchetto.AddRange(itemT.ID_Disponibilita);
                            itemFB.InizioMezzaFasciaPacchetto.Add(itemT.InizioMezzaFascia);
                        }
                        else
                        {
                            // A service with an ID of zero or below acts as a gap instead of a
                            // booking. The next start moves by minus ID minutes, so ID -10 moves
                            // 09:30 to 09:40, and the chain records availability id 0 and a false
                            // half-slot flag for it.
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));

                            var tempIDDisponibilita = new List<int>();
                            tempIDDisponibilita.Add(0);



                            itemFB.ID_DisponibilitaPacchetto.AddRange(tempIDDisponibilita);
                            itemFB.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }

                // Only candidates that found every following service remain.
                _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo.Where(p => p.Attiva));

                // Fase 02: creazione dei momenti disponibili facendo come cliente la T e poi la B
                //          soltanto quelli che verificano B + T diventano C del cliente

                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdineInverso);

                // Swaps B and T in the shared list for the second pass; they are put back after
                // that pass and before the merge.
                ElencoPrestazioni[indiceB] = _tempT;
                ElencoPrestazioni[indiceT] = _tempB;

                _listaSecondoTentativo = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, Data);

                foreach (var singoloItemF in _listaSecondoTentativo)
                {
                    singoloItemF.Attiva = true;
                    singoloItemF.ID_DisponibilitaPacchetto = new List<int>();
                    singoloItemF.InizioMezzaFasciaPacchetto = new List<bool>();
                    // Each slot of the reversed pass stores the swapped order, which DoChips later
                    // passes on.
                    singoloItemF.ElencoPrestazioni = new ObservableCollection<Prestazione>(ElencoPrestazioni);
                }

                fineFasciaPrecedente = new TimeSpan();

                foreach (var itemFB in _listaSecondoTentativo)
                {
                    fineFasciaPrecedente = itemFB.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemFB.ID_DisponibilitaPacchetto.AddRange(itemFB.ID_Disponibilita);
                    itemFB.InizioMezzaFasciaPacchetto.Add(itemFB.InizioMezzaFascia);

                    for (var iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            var temp = new ObservableCollection<FasciaConNPostazioni>();

                            var itemT = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, Data)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);

                            if (itemT == null)
                            {
                                itemFB.Attiva = false;
                                break;
                            }

                            fineFasciaPrecedente = itemT.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                            itemFB.ID_DisponibilitaPacchetto.AddRange(itemT.ID_Disponibilita);
                            itemFB.InizioMezzaFasciaPacchetto.Add(itemT.InizioMezzaFascia);
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));

                            var tempIDDisponibilita = new List<int>();
                            tempIDDisponibilita.Add(0);

                            itemFB.ID_DisponibilitaPacchetto.AddRange(tempIDDisponibilita);
                            itemFB.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }

                _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaSecondoTentativo.Where(p => p.Attiva));

                ElencoPrestazioni[indiceB] = _tempB;
                ElencoPrestazioni[indiceT] = _tempT;

                // Union joins both passes, and OrderBy on the start time gives the column a single
                // list in time order.
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo.Union(_listaSecondoTentativo).ToList().OrderBy(temp => temp.Inizio));
                }
                finally
                {
                    _semaforoPacchetto.Release();
                }
            }
            else
            {
                // Without both a B and a T, one pass in list order is enough and the semaphore is
                // not used.
                ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, Data);

                foreach (var singoloItemF in ListaDaVisualizzareCompleta)
                {
                    singoloItemF.Attiva = true;
                    singoloItemF.ID_DisponibilitaPacchetto = new List<int>();
                    singoloItemF.InizioMezzaFasciaPacchetto = new List<bool>();
                }

                var fineFasciaPrecedente = new TimeSpan();

                foreach (var itemF in ListaDaVisualizzareCompleta)
                {
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);

                    for (var i = 1; i < ElencoPrestazioni.Count; i++)
                    {
                        if (ElencoPrestazioni[i].ID > 0)
                        {
                            var temp = new ObservableCollection<FasciaConNPostazioni>();

                            var itemT = (await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[i].ID, ElencoPrestazioni[i].ID_PostazionePerRiga, Data)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);

                            if (itemT == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }

                            fineFasciaPrecedente = itemT.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[i].NMinuti, 0));
                            itemF.ID_DisponibilitaPacchetto.AddRange(itemT.ID_Disponibilita);
                            itemF.InizioMezzaFasciaPacchetto.Add(itemT.InizioMezzaFascia);
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[i].ID * -1, 0));

                            var tempIDDisponibilita = new List<int>();
                            tempIDDisponibilita.Add(0);

                            itemF.ID_DisponibilitaPacchetto.AddRange(tempIDDisponibilita);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }

                    }
                }

                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Attiva));
            }

            return ListaDaVisualizzareCompleta;
        }

        /// <summary>
        /// Returns one service's slots for a day, cached in Barrel under a key built from the date,
        /// the service and the postazione. Offline, any stored entry is returned even if expired;
        /// online, only an unexpired one. Otherwise it fetches through the retry policy, caches
        /// non-empty results for five minutes, and returns an empty list instead of null.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto1(int id_prestazione, int id_postazione, DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceDisponibiliPacchetto1");

            // The key is the fixed prefix, the eight-digit yyyyMMdd date, the service id and the
            // postazione id, separated by '|'.
            string key = "LeggiFasceDisponibiliPacchetto" + "|" + Data.ToString("yyyyMMdd") + "|" + id_prestazione.ToString() + "|" + id_postazione.ToString();

            var listaDaRestituire = new ObservableCollection<FasciaConNPostazioni>();

            // Offline with no stored entry, execution falls through to the request; if that fails,
            // the method ends with an empty list.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
                }
            }

            if (Barrel.Current.IsExpired(key) == false && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
            }

            listaDaRestituire = (await Policy.Handle<System.Net.WebException>()
                                        .Or<System.Net.Http.HttpRequestException>()
                                        .Or<TimeoutException>()
                                        .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))) // 2, 4, 8, 16 etc
                                        .ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione, Data))).Result;

            // Null and empty results are not cached, so the next call for this key asks the server
            // again.
            if (listaDaRestituire != null)
            {
                if (listaDaRestituire.Count > 0)
                {
                    Barrel.Current.Add(key: key, data: listaDaRestituire, expireIn: TimeSpan.FromMinutes(5));
                }
            }

            // Every key is recorded, even when nothing was cached, so DoChips can empty all of
            // them.
            if (_elencoKeyPacchettoDaCancellare.Contains(key) == false)
            {
                _elencoKeyPacchettoDaCancellare.Add(key);
            }

            return listaDaRestituire ?? new ObservableCollection<FasciaConNPostazioni>();
        }

        /// <summary>
        /// Requests one service's slots for one postazione. Unlike LeggiFasceDisponibili2, it
        /// always sends id_postazione, never sends the hour bounds and does not touch IsWaiting.
        /// Failures are thrown again for the retry policy, and the server's error phrase gives
        /// null.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione, int id_postazione, DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceDisponibiliPacchetto2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = "https://booking-api.example/api/ChiediFascieDisponibili";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    Dictionary<string, string> values = new Dictionary<string, string>
                  {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { "id_prestazione", id_prestazione.ToString()},
                        { "giornoscelto", Data.Day.ToString()},
                        { "mesescelto", Data.Month.ToString()},
                        { "annoscelto", Data.Year.ToString()},
                        { "giornoattuale", DateTime.Now.Day.ToString()},
                        { "meseattuale", DateTime.Now.Month.ToString()},
                        { "annoattuale", DateTime.Now.Year.ToString()},
                        { "oreattuale", DateTime.Now.Hour.ToString()},
                        { "minutiattuale", DateTime.Now.Minute.ToString()},
                        { "id_postazione", id_postazione.ToString()}
                  };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(string.Format(url), content);
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }



            if (error != null)
            {
                Analytics.TrackEvent("PrenotaQuando2 | ChiediFasceDisponibili | KO"); // appCenter
                throw error;
            }
            else
            {
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    return null;
                }
                else
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                }
            }
        }

        /// <summary>
        /// Retry wrapper for the occupied-slot read. After the retries run out, the Result is null,
        /// which DoSeSiLibera replaces with an empty list.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate(DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceOccupate");

            var ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();

            ListaDaVisualizzareCompleta = (await Policy.Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))) // 2, 4, 8, 16 etc
                .ExecuteAndCaptureAsync(async () => await LeggiFasceOccupate2(Data))).Result;

            return ListaDaVisualizzareCompleta;
        }

        /// <summary>
        /// Same request as LeggiFasceDisponibili2 plus occupate set to X, without postazione or
        /// hour bounds; the body is deserialized without checking for the server's error phrase.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2(DateTime Data)
        {
            Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceOccupate2");

            IsWaiting = true;

            var risultato = "";
            Exception error = null;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = "https://booking-api.example/api/ChiediFascieDisponibili";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { ID = s.ID })
                        .ToList().ForEach(s => { sb.Append(s.ID.ToString() + "|"); });
                    sb.Remove(sb.Length - 1, 1);

                    Dictionary<string, string> values = new Dictionary<string, string>
                  {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { "prestazioni", sb.ToString() },
                        { "giornoscelto", Data.Day.ToString()},
                        { "mesescelto", Data.Month.ToString()},
                        { "annoscelto", Data.Year.ToString()},
                        { "giornoattuale", DateTime.Now.Day.ToString()},
                        { "meseattuale", DateTime.Now.Month.ToString()},
                        { "annoattuale", DateTime.Now.Year.ToString()},
                        { "oreattuale", DateTime.Now.Hour.ToString()},
                        { "minutiattuale", DateTime.Now.Minute.ToString()},
                        { "occupate", "X" }
                  };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(string.Format(url), content);
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }

            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaQuando2 | LeggiFasceOccupate2 | KO"); // appCenter
                throw error;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
            }
        }






        /// <summary>
        /// Shows a one-second toast with black text on the app's PrimaryColor resource, converted
        /// from the Xamarin color to the System.Drawing color that the dialog library takes.
        /// </summary>
        private static void Toast(string Testo)
        {
            var config = new ToastConfig(Testo);
            config.SetDuration(1000);
            config.MessageTextColor = System.Drawing.Color.Black;
            config.SetBackgroundColor((System.Drawing.Color)  (Color)Application.Current.Resources["PrimaryColor"]);
            UserDialogs.Instance.Toast(config);
        }
        #region Timer
        /// <summary>
        /// Runs the reload countdown on a 100 ms Device timer. Time is _nSeconds minus the whole
        /// elapsed seconds; with 30 s, for example, 25.4 s elapsed gives 4 and the text turns red.
        /// At 0 the colors reset, the stopwatch restarts and DoRileggi reloads. The timer ends only
        /// after _stopwatchRefresh is stopped.
        /// </summary>
        private void StartTimerRefresh()
        {
            if (_stopwatchRefresh.IsRunning == false)
            {

                _stopwatchRefresh.Start();

                TimerTextColor = Color.FromHex("#FFFFFF");

                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {

                    // Truncation holds Time at each value for a whole second, so the zero check
                    // sees a tick while Time is 0; the Restart on that first tick sets Time back
                    // to _nSeconds.
                    Time = _nSeconds - (int)_stopwatchRefresh.Elapsed.TotalSeconds;

                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }

                    if (Time == 0)
                    {
                        TimerTextColor = Color.FromHex("#FFFFFF");
                        ColoreTestoTimer = Color.Black;
                        IsVisibleClockBlack = true;

                        // Restart resets the elapsed time to zero and keeps running, so the next
                        // period starts at once from _nSeconds.
                        _stopwatchRefresh.Restart();

                        // DoRileggi returns void, so the reload runs while the timer keeps
                        // ticking.
                        DoRileggi();

                        return true;
                    }

                    if (_stopwatchRefresh.IsRunning == false)
                    {
                        return false;
                    }
                    return true;
                });
            }
        }
        #endregion

        /// <summary>
        /// Prism calls this when the page is navigated to. The countdown is set up first, then the
        /// required parameters are checked: a missing Prestazioni, an empty list or a missing
        /// client id makes it go back. After that it highlights the current step, reads the hour
        /// bounds, loads the three days in parallel, joins the chat channels, hides the loader and
        /// starts the countdown.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            // A value of 0 disables the countdown and leaves _stopwatchRefresh null.
            if (_timerValue != 0)
            {
                TimerIsActive = true;

                _stopwatchRefresh = new Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;
                // Transparent text hides the count until StartTimerRefresh turns it white.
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

            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }

            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];

                // An empty list goes back, because the loaders read ElencoPrestazioni[0] and
                // joining the ids needs at least one service.
                if(ElencoPrestazioni.Count == 0)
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

            // Highlights the step at App.NStepPrenotazione. The 'step' parameter must have been
            // supplied, because nothing else fills ListaStepsDaVisualizzare.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            var orariString = await LeggiInformazioniMancanti.LeggiOrariMinMax();

            // Expects 'min|max'; for example, '8|20' gives 8 and 20. TryParse leaves 0 for a part
            // that does not parse, and a string without '|' leaves both bounds unchanged.
            if (orariString.Contains("|"))
            {
                var orariArray = orariString.Split('|');

                if (orariArray.Length > 0)
                {
                    int.TryParse(orariArray[0], out int radValue);
                    orarioMin = radValue;
                }

                if (orariArray.Length > 1)
                {
                    int.TryParse(orariArray[1], out int radValue);
                    orarioMax = radValue;
                }

            }

            // The first service decides the path for all three days, as in GoLeft, GoRight and
            // DoRileggi.
            var tasks = new List<Task<ObservableCollection<FasciaConNPostazioni>>>();

            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                foreach (var singoloGiorno in elencoDate)
                {
                    tasks.Add(ChiediFasceDisponibiliPacchetto(singoloGiorno));
                }
            }
            else
            {
                foreach (var singoloGiorno in elencoDate)
                {
                    tasks.Add(ChiediFasceDisponibili(singoloGiorno));
                }
            }

            // WhenAll keeps the order in which the tasks were added, so results[0..2] match
            // elencoDate[0..2].
            ObservableCollection<FasciaConNPostazioni>[] results = await Task.WhenAll(tasks);


            Data1ListaDisponibili = results[0];
            Data2ListaDisponibili = results[1];
            Data3ListaDisponibili = results[2];

            // Connecting only after the first load means reload messages start arriving once all
            // three lists are set.
            await service.InitAsync(App.GUID_ClienteNeutro);

            var ChanelName = "";

            // One channel per shown date, named with App.GUID_Barbiere, '|' and the yyyyMMdd date,
            // matching the names the arrow handlers leave and join.
            foreach (var singolaData in elencoDate)
            {
                ChanelName = App.GUID_Barbiere + "|" + singolaData.ToString("yyyyMMdd");

                var userConnectedMsg = new TheChat.Messages.UserConnectedMessage(App.GUID_ClienteNeutro, ChanelName);


                 service.JoinChannelAsync(userConnectedMsg);
            }

            Hide();

            if (TimerIsActive)
            {
                StartTimerRefresh();
            }
        }

        /// <summary>
        /// Shows the platform loader resolved through DependencyService, passing it an empty text.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ObneLin.Helpers.ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            DependencyService.Get<ObneLin.Helpers.ILoaderInterface>().Hide();
        }
    }

}
