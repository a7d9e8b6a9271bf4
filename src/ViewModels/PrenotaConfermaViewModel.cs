/*
 * Runs the last step of a booking: it takes the chosen services, date, time slot, customer and
 * optional station from the previous page, shows them, and sends the booking to remote HTTP
 * functions. InitializeAsync must run first, because it fills the fields the commands read, loads
 * the editable device calendars, decides whether plain confirmation or PayPal payment is offered,
 * may insist on a phone number or a real name, and starts the optional countdown. DoConferma
 * creates the booking either with one call or with one call per package item; it runs when called
 * directly or when OnNavigating sees PayPal report success. It then clears cached lists, schedules
 * local notifications, writes a calendar event and moves on. Each remote call goes through a Polly
 * retry wrapper around a method that posts JSON and rethrows its failure so the policy can retry
 * it. Back, cancel and timeout all stop the shared Stopwatch, and its stopped state also ends the
 * timer loop.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Polly;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Collections.ObjectModel;
using ObneLin.Models;
using Prism.Mvvm;
using MonkeyCache.FileStore;
using System.Linq;
using ObneLin.Helpers;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Calendars;
using Plugin.LocalNotification;
using ObneLin.Resources;
using Acr.UserDialogs;
using System.Drawing;
using Color = Xamarin.Forms.Color;
using System.Diagnostics;
using Microsoft.AppCenter.Analytics;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements ILoaderInterface itself by forwarding Show and Hide to the platform loader. It
    /// implements IInitializeAsync so that Prism calls InitializeAsync with the navigation
    /// parameters before the page is used.
    /// </summary>
    public class PrenotaConfermaViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        //ATTRIBUTI
        private int _time;
        /// <summary>
        /// Countdown length in seconds, copied from the barber's timer setting; StartTimer
        /// subtracts the stopwatch's elapsed whole seconds from it to get Time.
        /// </summary>
        private int _nSeconds;
        private Color _timerTextColor;
        private Color _coloreTestoTimer;
        /// <summary>
        /// Measures the time since the countdown started. Every exit path stops it, and a stopped
        /// stopwatch makes the timer callback end on its next tick.
        /// </summary>
        private Stopwatch _stopwatch;

        /// <summary>
        /// Holds only the calendars that accept new events, filled by LeggiCalendari. Its order
        /// matches ElencoNomiCalendari, and ScriviEventoNelCalendario finds the target index in it
        /// by name.
        /// </summary>
        List<Calendar> _elencoCalendari = new List<Calendar>();
        /// <summary>
        /// Services being booked, replaced in InitializeAsync by the Prestazioni parameter;
        /// InitializeAsync goes back instead of continuing when that list is empty.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();

        private ImageSource _imageSourceImmagine;
        private INavigationService _navigationService;
        private bool _isVisibleClockBlack;
        private bool _timerIsActive;
        bool _sceltaPostazioneConFoto;
        private bool _iswaiting;
        private bool _isEnabledConferma;
        private bool _isVisibleCliente;
        private bool _isPlaying;
        private bool _isVisibleCalendario;
        private bool _isVisibleNotifica;
        private bool _attivaNotifica;
        private bool _attivaCalendario;
        private bool _attivaPrimaNotificaCalendario;
        private bool _attivaSecondaNotificaCalendario;
        private bool _isVisiblePostazione;
        private bool _isVisibleSceltiAltroOrario;
        private bool _isEnabledAnnulla;
        /// <summary>
        /// Set at the start of a confirmation so that a second tap or a late PayPal callback cannot
        /// submit again; only a failed send whose reply is not GiaPresente clears it.
        /// </summary>
        private bool _confermaEffettuato;
        private bool isVisibleConferma;
        private bool isVisibleConfermaEPaga;
        /// <summary>
        /// True when at least one service asks for a deposit; the payment then covers only the
        /// deposits and the plain confirm button is hidden.
        /// </summary>
        private bool esisteCaparra;
        private bool isVisibleWebView;
        /// <summary>
        /// Set by OnNavigating when PayPal reports success, so that DoConferma also records the
        /// booking as paid.
        /// </summary>
        private bool _pagatoPayPal;

        /// <summary>
        /// Seconds allowed on this page, read from the barber's settings; zero turns the countdown
        /// off.
        /// </summary>
        private int _timerValue;
        /// <summary>
        /// Customer the booking is for, which can differ from the logged-in App.ID_Cliente; device
        /// reminders and calendar events are written only when the two match.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Booking id parsed from the server reply in DoConferma. It is used for the notification
        /// ids, the payment record and the calendar cache key.
        /// </summary>
        private int _id_Prenotazione;
        private int _nMinutiNotifica;
        private int _nMinutiPrimaNotificaCalendario;
        private int _nMinutiSecondaNotificaCalendario;

        DateTime _data;
        private string _prestazioneScelta;
        private string _ora;
        private string _dataVisualizzata;
        private string _dataVisualizzataCorpo;
        private string _Nome_ClienteCheStaPrenotando;
        private string _nomeCalendarioScelto;
        
        private string _note;
        private string _postazione;
        private string _colorePostazione;
        private string _prestazioneSceltaCompleta;
        /// <summary>
        /// Business account placed in the PayPal form; when InitializeAsync reads an empty or null
        /// value, the pay option stays hidden.
        /// </summary>
        private string PayPalBusiness;
        
        /// <summary>
        /// Chosen time slot, holding its start time and the availability ids and half-slot flags
        /// sent to the server. Package bookings index its per-item lists by service position.
        /// </summary>
        FasciaConNPostazioni _fascia;
        public List<string> _elencoNomiCalendari;
        Postazione postazioneScelta;
        /// <summary>
        /// Station list received from the previous page and handed back unchanged when navigating
        /// away.
        /// </summary>
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private HtmlWebViewSource _testoHtmlWebViewSource;
        /// <summary>
        /// Amount computed by ConfermaEPaga and sent again by ScriviPrenotazionePagata2 once the
        /// booking exists.
        /// </summary>
        private decimal importoDaPagare;

        //COSTRUTTORE
        public PrenotaConfermaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            TimerTextColor = Color.Transparent;
            ColoreTestoTimer = Color.Black;
            NomeCalendarioScelto = "";
            IsWaiting = false;
            ColorePostazione = "#FFFFFF";
            IsVisibleSceltiAltroOrario = false;
            // Until InitializeAsync decides about payment, the defaults show only the plain
            // confirm button and no web view.
            IsVisibleConferma = true;
            IsVisibleConfermaEPaga = false;
            IsVisibleWebView = false;
            // Created once, unlike the other commands, and routed to OnNavigating with a URL
            // string.
            NavigatingCommand = new DelegateCommand<string>(OnNavigating);
            TestoHtmlWebViewSource = new HtmlWebViewSource();
            TestoHtmlWebViewSource.Html = "";
            _pagatoPayPal = false;
        }

        /// <summary>
        /// Each of these accessors resolves the platform service from DependencyService on every
        /// read.
        /// </summary>
        private static ILocalNotificationService NotificationCenter => Xamarin.Forms.DependencyService.Get<ILocalNotificationService>();

        private static IRatingService RS => Xamarin.Forms.DependencyService.Get<IRatingService>();

        private static IPassKitWallet PK => Xamarin.Forms.DependencyService.Get<IPassKitWallet>();

		//DELEGATE
		public DelegateCommand CalendarioCommand { get => new DelegateCommand(GoCalendario); }
        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand around the same
        /// method.
        /// </summary>
        public DelegateCommand ConfermaEPagaCommand { get => new DelegateCommand(ConfermaEPaga); }
        public DelegateCommand BackCommand { get => new DelegateCommand(GoBack); }
        public DelegateCommand ConfermaCommand { get => new DelegateCommand(DoConferma); }
        public DelegateCommand AnnullaCommand { get => new DelegateCommand(Annulla); }
        public DelegateCommand<string> NavigatingCommand { get; }

        //PROPERTIES
        public HtmlWebViewSource TestoHtmlWebViewSource
        {
            get { return _testoHtmlWebViewSource; }
            set
            {
                SetProperty(ref _testoHtmlWebViewSource, value);
            }
        }
        public bool IsVisibleWebView
        {
            get { return isVisibleWebView; }
            set
            {
                SetProperty(ref isVisibleWebView, value);
            }
        }
        public bool IsVisibleConfermaEPaga
        {
            get { return isVisibleConfermaEPaga; }
            set
            {
                SetProperty(ref isVisibleConfermaEPaga, value);
            }
        }
        public bool IsVisibleConferma
        {
            get { return isVisibleConferma; }
            set
            {
                SetProperty(ref isVisibleConferma, value);
            }
        }
        /// <summary>
        /// Shown while the countdown runs and hidden once fewer than 6 seconds remain.
        /// </summary>
        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set
            {
                SetProperty(ref _isVisibleClockBlack, value);
            }
        }
        /// <summary>
        /// Decides whether the exit paths stop the Stopwatch and whether GoBack clears one step
        /// entry or two.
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
        /// Bindable copy of the countdown stopwatch; it is created only when the countdown is on,
        /// and the code that touches it checks TimerIsActive first.
        /// </summary>
        public Stopwatch Stopwatch
        {
            get { return _stopwatch; }
            set
            {
                SetProperty(ref _stopwatch, value);
            }
        }
        /// <summary>
        /// Starts transparent, turns white when the countdown starts and red when fewer than 6
        /// seconds remain.
        /// </summary>
        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set
            {
                SetProperty(ref _timerTextColor, value);
            }
        }
        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set
            {
                SetProperty(ref _coloreTestoTimer, value);
            }
        }
        /// <summary>
        /// Seconds left on the countdown, recomputed every 100 ms by StartTimer.
        /// </summary>
        public int Time
        {
            get { return _time; }
            set
            {
                SetProperty(ref _time, value);
            }
        }
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set
            {
                SetProperty(ref _sceltaPostazioneConFoto, value);
            }
        }
        public string PrestazioneSceltaCompleta
        {
            get { return _prestazioneSceltaCompleta; }
            set
            {
                SetProperty(ref _prestazioneSceltaCompleta, value);
            }
        }
        /// <summary>
        /// Step indicator shared with the other booking pages through the step parameter;
        /// App.NStepPrenotazione indexes the current entry.
        /// </summary>
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }
        public bool IsEnabledAnnulla
        {
            get { return _isEnabledAnnulla; }
            set
            {
                SetProperty(ref _isEnabledAnnulla, value);
            }
        }
        public bool IsVisibleSceltiAltroOrario
        {
            get { return _isVisibleSceltiAltroOrario; }
            set
            {
                SetProperty(ref _isVisibleSceltiAltroOrario, value);
            }
        }
        /// <summary>
        /// Station colour as a hex string; InitializeAsync replaces an empty colour with 000000.
        /// </summary>
        public string ColorePostazione
        {
            get { return _colorePostazione; }
            set
            {
                SetProperty(ref _colorePostazione, value);
            }
        }
        public bool IsVisiblePostazione
        {
            get { return _isVisiblePostazione; }
            set
            {
                SetProperty(ref _isVisiblePostazione, value);
            }
        }
        public string Postazione
        {
            get { return _postazione; }
            set
            {
                SetProperty(ref _postazione, value);
            }
        }
        public string Note
        {
            get { return _note; }
            set
            {
                SetProperty(ref _note, value);
            }
        }
        public int NMinutiSecondaNotificaCalendario
        {
            get { return _nMinutiSecondaNotificaCalendario; }
            set
            {
                SetProperty(ref _nMinutiSecondaNotificaCalendario, value);
            }
        }
        public bool AttivaSecondaNotificaCalendario
        {
            get { return _attivaSecondaNotificaCalendario; }
            set
            {
                SetProperty(ref _attivaSecondaNotificaCalendario, value);
            }
        }
        public int NMinutiPrimaNotificaCalendario
        {
            get { return _nMinutiPrimaNotificaCalendario; }
            set
            {
                SetProperty(ref _nMinutiPrimaNotificaCalendario, value);
            }
        }
        public bool AttivaPrimaNotificaCalendario
        {
            get { return _attivaPrimaNotificaCalendario; }
            set
            {
                SetProperty(ref _attivaPrimaNotificaCalendario, value);
            }
        }
        public bool AttivaCalendario
        {
            get { return _attivaCalendario; }
            set
            {
                SetProperty(ref _attivaCalendario, value);
            }
        }
        public int NMinutiNotifica
        {
            get { return _nMinutiNotifica; }
            set
            {
                SetProperty(ref _nMinutiNotifica, value);
            }
        }
        public bool AttivaNotifica
        {
            get { return _attivaNotifica; }
            set
            {
                SetProperty(ref _attivaNotifica, value);
            }
        }
        public bool IsVisibleNotifica
        {
            get { return _isVisibleNotifica; }
            set
            {
                SetProperty(ref _isVisibleNotifica, value);
            }
        }
        public bool IsVisibleCalendario
        {
            get { return _isVisibleCalendario; }
            set
            {
                SetProperty(ref _isVisibleCalendario, value);
            }
        }
        public string NomeCalendarioScelto
        {
            get { return _nomeCalendarioScelto; }
            set
            {
                SetProperty(ref _nomeCalendarioScelto, value);
            }
        }
        /// <summary>
        /// Names of the editable calendars, in the same order as _elencoCalendari; GoCalendario
        /// opens the picker only when this holds at least one name.
        /// </summary>
        public List<string> ElencoNomiCalendari
        {
            get { return _elencoNomiCalendari; }
            set
            {
                SetProperty(ref _elencoNomiCalendari, value);
            }
        }
        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set
            {
                SetProperty(ref _imageSourceImmagine, value);
            }
        }
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                SetProperty(ref _isPlaying, value);
            }
        }
        public bool IsVisibleCliente
        {
            get { return _isVisibleCliente; }
            set
            {
                SetProperty(ref _isVisibleCliente, value);
            }
        }
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }
        public bool IsEnabledConferma
        {
            get { return _isEnabledConferma; }
            set
            {
                SetProperty(ref _isEnabledConferma, value);
            }
        }
        public DateTime Data
        {
            get { return _data; }
            set
            {
                SetProperty(ref _data, value);
            }
        }
        public string DataVisualizzata
        {
            get { return _dataVisualizzata; }
            set
            {
                SetProperty(ref _dataVisualizzata, value);
            }
        }
        public string DataVisualizzataCorpo
        {
            get { return _dataVisualizzataCorpo; }
            set
            {
                SetProperty(ref _dataVisualizzataCorpo, value);
            }
        }
        public string PrestazioneScelta
        {
            get { return _prestazioneScelta; }
            set
            {
                SetProperty(ref _prestazioneScelta, value);
            }
        }
        public string Ora
        {
            get { return _ora; }
            set
            {
                SetProperty(ref _ora, value);
            }
        }

        /// <summary>
        /// Opens the calendar picker popup with every value this page needs to rebuild itself,
        /// since VaiA names this page as the one to return to. On return, InitializeAsync reads the
        /// Calendario parameter to set the chosen calendar.
        /// </summary>
        public void GoCalendario()
        {
            if (ElencoNomiCalendari is not null && ElencoNomiCalendari.Count > 0)
            {
                var navigationParams = new NavigationParameters
                {
                    { "Prestazioni", ElencoPrestazioni },
                    { "Data", Data },
                    { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                    { "Fascia", _fascia },
                    { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                    { "elenco", _elencoCalendari },
                    { "VaiA", "PrenotaConferma" },
                    { "step", ListaStepsDaVisualizzare },
                    { "elencoPP", elencoPP  }
                };
                // The station is optional and is added only when one was chosen, which matches how
                // InitializeAsync treats a missing Postazione key.
                if (postazioneScelta != null)
                {
                    navigationParams.Add("Postazione", postazioneScelta);
                }
                _navigationService.NavigateAsync("PopUpCalendari", navigationParams);
            }
        }

        /// <summary>
        /// Goes back to the date or time step of the booking flow, clearing the step indicator
        /// entries this page used and passing back the services, date, slot, customer and stations.
        /// The timer callback also calls it when the countdown reaches zero.
        /// </summary>
        public async void GoBack()
        {
            // With the countdown on, the stopwatch is stopped first, which also makes a running
            // timer callback return false on its next tick.
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }
            // With the countdown on, two step entries are reset and App.NStepPrenotazione drops by
            // two; without it, one entry is reset and the counter drops by one. For example, with
            // the counter at 4 and the timer active, entries 4 and 3 are cleared and the counter
            // ends at 2.
            if (TimerIsActive)
            {
                for (int i =0; i < 2; i++)                 
                {
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                    App.NStepPrenotazione--;
                }
            }
            else
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                App.NStepPrenotazione--;
            }
            // Carries back the values this page received in InitializeAsync, plus the station
            // selection mode.
            var navigationParams = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "Data", _data },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Fascia", _fascia },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare },
                { "elencoPP", elencoPP },
                { "SceltaPostazioneConFoto", SceltaPostazioneConFoto }
            };

            if (postazioneScelta != null)
            {
                navigationParams.Add("Postazione", postazioneScelta);
            }

            Show("un attimo...");
            await Task.Delay(200);
            // App.OrdinePrenotazione picks the page to return to: COQU leads to PrenotaQuando,
            // COQU2 to PrenotaQuando2, and any other value to PrenotaData.
            if (App.OrdinePrenotazione == "COQU")
            {
                await _navigationService.NavigateAsync("PrenotaQuando", navigationParams);
            }
            else
            if (App.OrdinePrenotazione == "COQU2")
            {
                await _navigationService.NavigateAsync("PrenotaQuando2", navigationParams);
            }
            else
            {
                await _navigationService.NavigateAsync("PrenotaData", navigationParams);
            }
        }

        /// <summary>
        /// Abandons the booking: it stops the countdown if it runs and returns to MainPage.
        /// OnNavigating also calls it when the payment fails or is cancelled.
        /// </summary>
        public void Annulla()
        {
            Analytics.TrackEvent("PrenotaConferma | Annulla");

            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }
            // On iOS a relative path is pushed; on other platforms the leading slash makes Prism
            // reset the navigation stack to MainPage.
            if (Device.RuntimePlatform == "iOS")
            {
                // Called with no parameters, default modal handling and animation turned off.
                _navigationService.NavigateAsync("MainPage", null, null, false);
            }
            else
            {
                _navigationService.NavigateAsync("/MainPage", null, null, false);
            }
        }

        /// <summary>
        /// Builds a hidden PayPal checkout form for the amount due and shows it in the web view,
        /// where a script submits it as soon as the page loads. The booking itself is created
        /// later, when OnNavigating sees the return page.
        /// </summary>
        private void ConfermaEPaga()
        {
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }
            // The amount is the sum of the deposits when any service has one, otherwise the sum of
            // the full prices. For example, services priced 20 and 15 with deposits 5 and 0 give 5
            // labelled Caparra; with no deposits they give 35 labelled Prenotazione.
            importoDaPagare = 0;
            string DescrizionePagamento = "";
            if (esisteCaparra)
            {
                importoDaPagare = ElencoPrestazioni.Sum(x => x.Caparra);
                DescrizionePagamento = "Caparra";
            }
            else
            {
                importoDaPagare = ElencoPrestazioni.Sum(x => x.Prezzo);
                DescrizionePagamento = "Prenotazione";
            }
            
            StringBuilder htmlSource = new StringBuilder();
            htmlSource.AppendLine("<form action=\"https://www.paypal.com/cgi-bin/webscr\" method=\"post\" target=\"_top\" id=\"FormPayPal\" hidden>");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"cmd\" value=\"_xclick\">");
            htmlSource.Append("<input type=\"hidden\" name=\"business\" value=\"");
            // Uses the business account read in InitializeAsync.
            htmlSource.Append(PayPalBusiness);
            htmlSource.AppendLine("\">");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"lc\" value=\"IT\" >");
            htmlSource.Append("<input type=\"hidden\" name=\"item_name\" value=\"");
            htmlSource.AppendLine(DescrizionePagamento);
            htmlSource.AppendLine("\" > ");
            htmlSource.Append("<input type=\"hidden\" name=\"item_number\" value=\"");
            htmlSource.Append(DateTime.Now.ToString("hhmmddMMyyyy"));
            htmlSource.AppendLine("\" > ");
            htmlSource.Append("<input type=\"hidden\" name=\"amount\" value=\"");
            // Under a culture with a decimal comma, the ###0.00 format yields text such as 12,50,
            // and the replace turns it into 12.50. The pattern has no grouping separator, so the
            // only comma replaced is the decimal one.
            htmlSource.Append(importoDaPagare.ToString("###0.00").Replace(",","."));
            htmlSource.AppendLine("\" > ");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"currency_code\" value=\"EUR\" > ");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"button_subtype\" value=\"services\"> ");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"no_note\" value=\"1\" > ");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"no_shipping\" value=\"1\"> ");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"rm\" value=\"1\" > ");
            // The return and cancel_return pages are the two targets whose names OnNavigating
            // watches for to learn the payment outcome.
            htmlSource.AppendLine("<input type=\"hidden\" name=\"return\" value=\"http://www.shop.example/ok.html\" > ");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"cancel_return\" value=\"http://www.shop.example/ko.html\">");
            htmlSource.AppendLine("<input type=\"hidden\" name=\"bn\" value= \"PP -BuyNowBF:btn_buynowCC_LG.gif:NonHosted\" > ");
            htmlSource.AppendLine("<input type=\"image\" src=\"https://www.paypalobjects.com/it_IT/IT/i/btn/btn_buynowCC_LG.gif\" border = \"0\" name = \"submit\" alt = \"PayPal è il metodo rapido e sicuro per pagare e farsi pagare online.\" > ");
            htmlSource.AppendLine("<img alt=\"\" border=\"0\" src =\"https://www.paypalobjects.com/it_IT/i/scr/pixel.gif\" width =\"1\" height =\"1\" > ");
            htmlSource.AppendLine("</form>");
            htmlSource.AppendLine("<script>");
            // Submitting on DOMContentLoaded sends the user straight to PayPal without pressing
            // any visible button.
            htmlSource.AppendLine("document.addEventListener(\"DOMContentLoaded\", function() {");
            htmlSource.AppendLine("document.getElementById(\"FormPayPal\").submit();");
            htmlSource.AppendLine("});");
            htmlSource.AppendLine("</script>");

            // Replacing the Html on the bound source and then showing the web view loads the form.
            TestoHtmlWebViewSource.Html = htmlSource.ToString();
            IsVisibleWebView = true;
        }

        /// <summary>
        /// Watches the URLs passed through NavigatingCommand. A URL containing ok.html means the
        /// payment succeeded and the booking is confirmed as paid. A URL containing ko.html means
        /// failure or cancellation, so an alert is shown and the booking is abandoned. Any other
        /// URL is ignored, which lets the checkout pages load.
        /// </summary>
        private void OnNavigating(string url)
        {
            if (url.Contains("ok.html"))
            {
                IsVisibleWebView = false;
                // Pagamento avvenuto con successo.
                // Salvare i dati di avvenuto pagamento
                _pagatoPayPal = true;
                // The paid flag is set before this call because DoConferma reads it after the
                // booking is created to decide whether to record the payment.
                DoConferma();
            }
            else if (url.Contains("ko.html"))
            {
                IsVisibleWebView = false;
                // in caso di errore o di annullamento
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Pagamento Ordine", "C'è stato un errore nel pagamento, oppure è stato annullato.", "OK");
                _pagatoPayPal = false;
                Annulla();
            }

        }

        /// <summary>
        /// Creates the booking once per page visit. It stops the countdown, makes sure a valid
        /// fiscal code exists when the barber uses electronic invoicing, and sends the booking. On
        /// success, for the logged-in customer, it clears cached booking data, records a PayPal
        /// payment, schedules reminders, writes the calendar event, asks for a rating and navigates
        /// on. On a GiaPresente reply it asks for another slot; on any other failure it lets the
        /// user try again.
        /// </summary>
        public async void DoConferma()
        {
            Show("un attimo...");
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }
            // Once a send has started, any later call skips everything below.
            if (!_confermaEffettuato)
            {
                _confermaEffettuato = true;
                Analytics.TrackEvent("PrenotaConferma | Conferma");

                //Controlla codice fiscale (per Fatturazione Elettronica)
                if (await LeggiInformazioniMancanti.LeggiFEBarbiere(App.ID_Barbiere))
                {
                    // Electronic invoicing needs a valid fiscal code: the stored one is checked
                    // first, and the prompt appears only when that code fails
                    // VerificaCodiceFiscale.
                    bool OKCF = false;
                    string codicefiscale = await LeggiInformazioniMancanti.LeggiCodiceFiscale();
                    if (!ObneLin.Helpers.CheckCodiceFiscale.VerificaCodiceFiscale(codicefiscale))
                    {
                        // The prompt cannot be cancelled and repeats until the upper-cased input
                        // passes VerificaCodiceFiscale. Empty input or a cancel result just shows
                        // the prompt again, and an invalid code shows an alert first. A valid code
                        // is stored with ScriviCodiceFiscale.
                        do
                        {
                            PromptResult CF = await UserDialogs.Instance.PromptAsync(new PromptConfig
                            {
                                InputType = InputType.Default,
                                OkText = AppResources.Avanti,
                                CancelText = AppResources.Annulla,
                                IsCancellable = false,
                                Message = AppResources.InserisciCodiceFiscale,
                                Title = AppResources.CodiceFiscaleObbligatorioPrenotazione,
                                Text = ""
                            });
                            if (CF.Ok && !string.IsNullOrWhiteSpace(CF.Text))
                            {
                                codicefiscale = CF.Text.ToUpper();
                                if (!ObneLin.Helpers.CheckCodiceFiscale.VerificaCodiceFiscale(codicefiscale))
                                {
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio, AppResources.CodiceFiscaleValido, AppResources.AlertOK);
                                    OKCF = false;
                                }
                                else
                                {
                                    OKCF = true;
                                    LeggiInformazioniMancanti.ScriviCodiceFiscale(codicefiscale);
                                }
                            }
                        } while (!OKCF);
                    }
                }

                //Creazione prenotazione
                string risultato = "";
                // A positive ID_PostazionePerRiga on the first service marks a package whose items
                // may be booked at different stations, and each item then gets its own server
                // call. Every other booking sends all services and availabilities in a single
                // call.
                if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
                {
                    //prenotazione che nConferma è un pacchetto e le prestazioni si prenotano in postazioni diverse
                    int id_PrenotazionePacchetto = 0;
                    int ID_PrestazioneDaScrivere = 0;
                    int ID_DisponibilitaDaScrivere = 0;
                    int ID_PostazioneNellaDisponibilita = 0;
                    // Service ids already chosen in this loop; the station lookup below skips
                    // table entries whose service appears here.
                    ObservableCollection<int> elecoPrestazioniGiaUsate = new ObservableCollection<int>();
                    
                    // Each item reads _fascia.ID_DisponibilitaPacchetto and
                    // _fascia.InizioMezzaFasciaPacchetto at its own position, so those lists must
                    // be at least as long as ElencoPrestazioni. Items whose ID is zero or less are
                    // skipped.
                    for (int i=0; i < ElencoPrestazioni.Count; i++)
                    {
                        if (ElencoPrestazioni[i].ID > 0) //è la prima prestazione
                        {
                            // The package header record is created once, for the first item, and
                            // its id is shared by every item's booking. A reply such as OK|7
                            // yields id 7. A reply without OK or without a pipe leaves the id at
                            // 0, and the items are then sent with 0.
                            if (i == 0)
                            {
                                //Scrivo in tabella PrenotazionePacchetto il pacchetto prenotato
                                string RispostaScrivePrenotazionePacchetto = await ScriviPrenotazionePacchetto(ElencoPrestazioni[i].ID_PrestazionePacchetto);
                                if (RispostaScrivePrenotazionePacchetto.Contains("OK"))
                                {
                                    int ind = RispostaScrivePrenotazionePacchetto.IndexOf("|");

                                    if (ind > -1)
                                    {
                                        // Parses everything after the first pipe; TryParse sets
                                        // the id to 0 when that text is not a whole number.
                                        int.TryParse(RispostaScrivePrenotazionePacchetto.Substring(ind + 1), out id_PrenotazionePacchetto);

                                    }
                                }
                            }

                            //Dalla tabella App.ElencoPostazionePrestazionePacchetto recupero il numerto di postazioni diverse in cui
                            //le prestazioni in quella postazione possono essere eseguite
                            //PostazioneSelezionabile=1 rimane quella data, se invece è >1 bisogna verificare l'effettiva disponibilità
                            if (App.ElencoPostazionePrestazionePacchetto.Count == 0)
                            {
                                // With no package-station table loaded, the item's own service and
                                // the matching availability of the slot are used as given.
                                ID_PrestazioneDaScrivere = ElencoPrestazioni[i].ID;
                                ID_DisponibilitaDaScrivere = _fascia.ID_DisponibilitaPacchetto[i];
                            }
                            else
                            {
                                // Grouping by ID_Postazione and counting the groups shows whether
                                // every entry names the same station; the per-group count built
                                // inside is not part of the test. One station means the item's own
                                // service is booked as is; more than one means the station is
                                // looked up from the availability.
                                if (App.ElencoPostazionePrestazionePacchetto.GroupBy(item => item.ID_Postazione, (key, elements) => new { key, nPostazioniDistinte = elements.Distinct().Count() }).Count() == 1)
                                {
                                    ID_PrestazioneDaScrivere = ElencoPrestazioni[i].ID;
                                    ID_DisponibilitaDaScrivere = _fascia.ID_DisponibilitaPacchetto[i];
                                }
                                else
                                {
                                    //Recupero il ID_Postazione della postazione scelta dall'utente attraverso la scelta
                                    //delle fasce (e quindi delle disponibilità)
                                    //((B6,2021-07-05),(B6,2021-07-06),(B5,2021-07-07),(B6,2021-07-08))
                                    
                                    ID_DisponibilitaDaScrivere = _fascia.ID_DisponibilitaPacchetto[i];

                                    //Leggo in tabella Disponibilita, in base a ID_Disponibilita, a quali postazioni appartiene
                                    //in caso ce ne sia solo una è quella da usare altrimenti deve esserci tra le postazioni 
                                    //presente quella ottenuta dalla fascia scelta
                                    ID_PrestazioneDaScrivere = 0; //lo imposto a 0 così se _ID_PostazioneNellaDisponibilita non trova niente esco dal ciclo
                                    // The server lookup returns the station that owns this
                                    // availability, or 0. When every retry fails, Polly's captured
                                    // result is the default 0 as well. A 0 leaves
                                    // ID_PrestazioneDaScrivere at 0, so this item is not written.
                                    ID_PostazioneNellaDisponibilita = await LeggiIDPostazioneDaIDDisponibilita(_fascia.ID_DisponibilitaPacchetto[i]);
                                    if (ID_PostazioneNellaDisponibilita > 0)
                                    { //significa che la disponibilità è legata a una ed una sola postazione
                                        //Ora faccio una query nella tabella PostazionePrestazionePacchetto e vedo se in base al modo
                                        //scelto dall'utente (nel caso di prestazioni in postazioni multiple) può eseguire la prestazione scelta
                                        //negli orari scelti
                                        //ID_PrestazionePacchetto; fisso
                                        //PrestazioneSelezionabile="" => è una prestazione che faccio usualmente in quella postazione
                                        //                               la prestazione si trova direttamente in Prestazione.ID_Prestazione

                                        //PrestazioneSelezionabile=1 => è una prestazione che può fare in tutte le postazioni
                                        //per cui posso inserire solo quella data che si trova in Prestazione.ID_Prestazione

                                        //PrestazioneSelezionabile=2 => è una prestazione che può fare in postazioni diverse
                                        //quindi devo cercare la prestazione PrestazionePacchetto.ID_Prestazione di quella postazione
                                        //non ancora presente in ElencoPrestazioniGiaUsate
                                        
                                        PostazionePrestazione _prestazioneInTabellaPrestazione = App.ElencoPostazionePrestazionePacchetto.FirstOrDefault(s => s.ID_Postazione == ID_PostazioneNellaDisponibilita);
                                        // The first table entry for that station supplies the
                                        // service. When that service is already in
                                        // elecoPrestazioniGiaUsate, the loop below takes the first
                                        // other entry for the same station whose service is not.
                                        // If no entry qualifies, the service id stays 0 and the
                                        // item is not written.
                                        if (_prestazioneInTabellaPrestazione != null)
                                        {
                                            if (!elecoPrestazioniGiaUsate.Contains(_prestazioneInTabellaPrestazione.ID_Prestazione))
                                            { //in questo modo di sicuro trova la prima prestazione da prenotare con quel pacchetto
                                                ID_PrestazioneDaScrivere = _prestazioneInTabellaPrestazione.ID_Prestazione;

                                            }
                                            else
                                            { //se non la trova vuol dire che è già presente quell'ID_Prestazione, per cui devo cercare l'ID_Prestazione
                                              //relativo a un'altra postazione
                                                foreach (PostazionePrestazione _prestazioneInTabellaPP in App.ElencoPostazionePrestazionePacchetto)
                                                {
                                                    if (_prestazioneInTabellaPP.ID_Postazione == ID_PostazioneNellaDisponibilita
                                                        && !elecoPrestazioniGiaUsate.Contains(_prestazioneInTabellaPP.ID_Prestazione))
                                                    {
                                                        ID_PrestazioneDaScrivere = _prestazioneInTabellaPP.ID_Prestazione;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            //scrivo prenotazione (se ho i dati che mi servono)
                            if (ID_PrestazioneDaScrivere > 0 && ID_DisponibilitaDaScrivere > 0)
                            {
                                // Each item's reply is appended with a trailing pipe, so the final
                                // string holds all replies in order. For example, replies OK|55
                                // and OK|56 give OK|55|OK|56|, and the id parsed later comes from
                                // the first reply.
                                risultato = risultato + await ScriviConferma("id_prestazione", ID_PrestazioneDaScrivere.ToString(), 
                                                                                    ID_DisponibilitaDaScrivere.ToString(), 
                                                                                    _fascia.InizioMezzaFasciaPacchetto[i],
                                                                                    id_PrenotazionePacchetto);
                                risultato = risultato + "|";
                            }
                        }
                    }
                }
                else
                {
                    // Service ids are joined with pipes and the trailing pipe is removed, so ids 4
                    // and 9 become 4|9. InitializeAsync goes back instead of continuing on an
                    // empty list, so the Remove has at least one character to cut.
                    StringBuilder ListaPrestazioniDaInserireInPrenotazione = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { ID = s.ID }).ToList().ForEach(s => ListaPrestazioniDaInserireInPrenotazione.Append(s.ID + "|"));
                    ListaPrestazioniDaInserireInPrenotazione.Remove(ListaPrestazioniDaInserireInPrenotazione.Length - 1, 1);
                    // Availability ids are joined the same way, but the separator is written
                    // before every id after the first, so 101 and 102 give 101|102.
                    bool firstTime = true;
                    StringBuilder stringBuilderDisponibilita = new StringBuilder();
                    foreach (int disponibilita in _fascia.ID_Disponibilita)
                    {
                        if (firstTime)
                        {
                            firstTime = false;
                        }
                        else
                        {
                            stringBuilderDisponibilita.Append("|");
                        }
                        stringBuilderDisponibilita.Append(disponibilita);
                    }
                    // The single call sends the joined lists under prestazioni with package id 0.
                    // The appended pipe turns a reply such as OK|123 into OK|123|, so the parse
                    // below finds the id between the first two pipes.
                    risultato = await ScriviConferma("prestazioni", ListaPrestazioniDaInserireInPrenotazione.ToString(), 
                                                        stringBuilderDisponibilita.ToString(), _fascia.InizioMezzaFascia, 0);
                    risultato = risultato + "|";
                }
                // In the single-call branch the appended pipe keeps this string non-empty; only
                // the package branch can arrive here with nothing written, and then no further
                // step runs.
                if (risultato != "")
                {
                    // Success is judged on the whole concatenated string, which only needs to
                    // contain OK somewhere.
                    if (risultato.Contains("OK"))
                    {

                        Analytics.TrackEvent("PrenotaConferma | Conferma | OK");

                        // The booking id is the text between the first and second pipe: in OK|123|
                        // those pipes sit at indexes 2 and 6, giving 123. Missing pipes leave
                        // _id_Prenotazione unchanged, while text that is not a number sets it to
                        // 0.
                        int ind = risultato.IndexOf("|");
                        int ind2 = risultato.IndexOf("|", ind + 1);

                        if (ind > -1 && ind2 > -1)
                        {
                            int.TryParse(risultato.Substring(ind + 1, ind2 - ind - 1), out _id_Prenotazione);
                        }

                        //ora scrive nel calendario e imposta le notifiche
                        //solo il cliente che in quel momento ha effettuato il login deve fare questi passi

                        if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                        {
                            // The device-side steps need a real booking id; without one the page
                            // just returns to MainPage.
                            if (_id_Prenotazione > 0)
                            {
                                string risposta;
                                string testoNotifica = "";

                                //Ricarico ProssimaPrenotazione
                                string key = "LeggiProssima|" + App.ID_Cliente.ToString();
                                // Emptying these three MonkeyCache entries for the customer forces
                                // the next reads of the upcoming booking, the booking list and the
                                // upcoming count to fetch fresh data that includes this booking.
                                Barrel.Current.Empty(key: key);

                                //Ricarico ListaPrenotazioni
                                string key2 = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
                                Barrel.Current.Empty(key: key2);

                                //Ricarico Conta
                                string key3 = "ContaProssimePrenotazioni|" + App.ID_Cliente.ToString();
                                Barrel.Current.Empty(key: key3);

                                //se è stata selezionata la modalità pagamento con PayPal
                                //viene aggiornato anche il campo pagato nella tabella Prenotazione
                                //inserendo così l'avvenuto pagamento con PayPal
                                if (_pagatoPayPal)
                                {
                                    // Records the PayPal payment of importoDaPagare against
                                    // _id_Prenotazione on the server.
                                    PrenotazionePagata();
                                }

                                //Prendi il testo aggiuntivo per la notifica
                                if ((AttivaNotifica && NMinutiNotifica > 0) || (AttivaCalendario && NomeCalendarioScelto != ""))
                                {
                                    // The extra text is fetched once and shared by the local
                                    // notification and the calendar event description, and only
                                    // when at least one of them will be written.
                                    risposta = await LeggiInformazioniMancanti.LeggiTestoAggiuntivoLocalNotification();
                                    testoNotifica = risposta;
                                }
                                

                                //Local Notification
                                if (AttivaNotifica && NMinutiNotifica > 0)
                                {
                                    //SalvaNotificaInSettings
                                    Settings.NMinutiAvviso = NMinutiNotifica; 

                                    // Summary
                                    string _title = AppResources.Prenotazione + " " + ObneLin.Helpers.Settings.NomeBarbiere;
                                    // The chosen minutes were just saved as the default that
                                    // InitializeAsync loads next time; the text states those
                                    // minutes, the barber and the service, with any extra text
                                    // after a period.
                                    string _description = AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. " + ObneLin.Helpers.Settings.NomeBarbiere +
                                        " " + AppResources.TiAspettaPer + " " + PrestazioneScelta;

                                    if (!String.IsNullOrEmpty(testoNotifica))
                                    {
                                        _description = _description + ". " + testoNotifica;
                                    }
                                    
                                    // The reminder fires the chosen number of minutes before the
                                    // slot start, which is built from the booking date and
                                    // _fascia.Inizio; a 15:30 slot with 60 minutes fires at 14:30.
                                    // The booking id serves as the notification id.
                                    DateTime _dateTimeAppuntamento = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                                    var notification = new NotificationRequest
                                    {
                                        BadgeNumber = 1,
                                        Description = _description,
                                        Title = _title,
                                        NotificationId = _id_Prenotazione,
                                        Schedule = new NotificationRequestSchedule
                                        {
                                            NotifyTime = _dateTimeAppuntamento.AddMinutes(-_nMinutiNotifica)
                                        }
                                    };
                                    await LocalNotificationCenter.Current.Show(notification);
                                }


                                //Chiedi Rating negozio
                                await LeggiInformazioniMancanti.LeggiRatingBarbiere();
                                if (Settings.RatingBarbiere)
                                {
                                    //Aggiungi messaggio di verifica prestazione

                                    string _title2 = AppResources.VerificaPrestazione;
                                    // Prepares a second notification that asks the customer to
                                    // rate the service once it is over.
                                    string _description2 = AppResources.VuoiValutare + " " + PrestazioneScelta + AppResources.AppenaEffettuataDa + " " + ObneLin.Helpers.Settings.NomeBarbiere + "?";

                                    // It fires the last service's duration plus 30 minutes after
                                    // the slot start, so a 15:30 slot whose last service lasts 45
                                    // minutes fires at 16:45. Negating the booking id keeps it
                                    // apart from the reminder, for example 123 and -123.
                                    DateTime _dateTimeAppuntamento2 = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                                    var notification2 = new NotificationRequest
                                    {
                                        BadgeNumber = 1,
                                        Description = _description2,
                                        Title = _title2,
                                        NotificationId = _id_Prenotazione * -1,
                                        Schedule = new NotificationRequestSchedule
                                        {
                                            NotifyTime = _dateTimeAppuntamento2.AddMinutes(ElencoPrestazioni[ElencoPrestazioni.Count - 1].NMinuti + 30)
                                        }
                                    };
                                    await LocalNotificationCenter.Current.Show(notification2);
                                }

                                //Calendario
                                if (AttivaCalendario && NomeCalendarioScelto != "")
                                {
                                    // Writes the event only when calendar writing is on and a name
                                    // is set. The name stays empty when LeggiCalendari finds no
                                    // editable calendar and no Calendario parameter came back.
                                    await ScriviEventoNelCalendario(testoNotifica);
                                }

                                //Chiedi Rating su app
                                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
                                {
                                    // The store rating prompt is requested only on iOS phones;
                                    // every other platform or idiom just logs the Android event.
                                    Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | iOS");
                                    //Questo funziona i maniera diversa in base alla versione di iOS
                                    RS.ShowRatingPrompt();
                                }
                                else
                                {
                                    Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | Android");
                                    //Qui non c'è bisogno di chiedere il rating
                                }

                                //se ci ritrova in un e-commerce deve visualizzare un articolo suggerito della prestazione appena prenotata
                                if (await LeggiInformazioniMancanti.LeggiEcommerceBarbiere(App.ID_Barbiere))
                                {

                                    // Joins the booked service ids with pipes, as for the single
                                    // booking call, to ask for an article suggested for them. With
                                    // a result the page opens ArticoloSuggerito; otherwise it goes
                                    // home.
                                    StringBuilder ListaPrestazioniDaInserireInPrenotazione = new StringBuilder();
                                    ElencoPrestazioni.Select(s => new { ID = s.ID }).ToList().ForEach(s => ListaPrestazioniDaInserireInPrenotazione.Append(s.ID + "|"));
                                    ListaPrestazioniDaInserireInPrenotazione.Remove(ListaPrestazioniDaInserireInPrenotazione.Length - 1, 1);
                                    Articolo _scheda = new Articolo();
                                    _scheda = await LeggiInformazioniMancanti.LeggiArticoloSuggerito(ListaPrestazioniDaInserireInPrenotazione.ToString());
                                    if (_scheda != null)
                                    {
                                        var navigationParameter = new NavigationParameters
                                        {
                                            { "Scheda", _scheda}
                                        };
                                        // The loader is hidden before each navigation away from
                                        // this page on these success paths.
                                        Hide();
                                        await _navigationService.NavigateAsync("ArticoloSuggerito", navigationParameter);
                                    }
                                    else
                                    {
                                        Hide();
                                        // Same home navigation as in Annulla, but animated.
                                        if (Device.RuntimePlatform == "iOS")
                                        {
                                            await _navigationService.NavigateAsync("MainPage");
                                        }
                                        else
                                        {
                                            await _navigationService.NavigateAsync("/MainPage");
                                        }
                                    }
                                }
                                else
                                {
                                    Hide();
                                    if (Device.RuntimePlatform == "iOS")
                                    {
                                        await _navigationService.NavigateAsync("MainPage");
                                    }
                                    else
                                    {
                                        await _navigationService.NavigateAsync("/MainPage");
                                    }
                                }
                               
                            }
                            else
                            {
                                Hide();
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    await _navigationService.NavigateAsync("MainPage");
                                }
                                else
                                {
                                    await _navigationService.NavigateAsync("/MainPage");
                                }
                            }
                        }
                        else
                        {
                            Hide();
                            if (Device.RuntimePlatform == "iOS")
                            {
                                await _navigationService.NavigateAsync("MainPage");
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("/MainPage");
                            }
                        }
                    }
                    else
                    {
                        // Reached when the reply contains no OK.
                        Hide();
                        Analytics.TrackEvent("PrenotaConferma | Conferma | GiaPresente");

                        // GiaPresente means the slot is taken: _confermaEffettuato stays set, so
                        // this page cannot resend, and the user is pointed to another time. Any
                        // other reply clears the guard and re-enables the button for a new
                        // attempt.
                        if (risultato.Contains("GiaPresente"))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ConfermaPrenotazione, AppResources.ScegliUnAltraFasciaOrariaPerPrenotare, AppResources.AlertOK);
                            IsVisibleSceltiAltroOrario = true;
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ConfermaPrenotazione, AppResources.InvioNonRiuscito, AppResources.AlertOK);
                            _confermaEffettuato = false;
                            IsEnabledConferma = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs ScriviConferma2 under a Polly policy that retries network, HTTP and timeout
        /// exceptions up to 5 times, waiting 2, 4, 8, 16 and 32 seconds, which allows six attempts
        /// over about a minute. ExecuteAndCaptureAsync captures the final failure, and any other
        /// exception type at once, instead of throwing. The result is then null and becomes an
        /// empty string, which DoConferma treats as a failed send.
        /// </summary>
        private async Task<string> ScriviConferma(string nomeChiave, string valoreCampo, string elencoDisponibilita, bool InizioMezzaFascia, int ID_PrenotazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviConferma");

            return (await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviConferma2(nomeChiave, valoreCampo, elencoDisponibilita, InizioMezzaFascia, ID_PrenotazionePacchetto))).Result ?? "";
        }
        /// <summary>
        /// Posts one booking request as JSON and returns the raw reply text. nomeChiave decides how
        /// the services are named: a single id under id_prestazione for package items, or a
        /// pipe-joined list under prestazioni. Any exception is held until the waiting flags are
        /// reset, then rethrown so that the retry policy sees it.
        /// </summary>
        private async Task<string> ScriviConferma2(string nomeChiave, string valoreCampo, string elencoDisponibilita, bool inizioMezzaFascia, int ID_PrenotazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviConferma2");

            IsWaiting = true;
            // Conferma stays disabled after this call; DoConferma turns it back on only after a
            // failed send.
            IsEnabledConferma = false;
            IsEnabledAnnulla = false;
            string risultato = "";
            // A null note becomes empty before its text is used below.
            if (Note == null)
            {
                Note = "";
            }
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    // The key header value comes from RecuperaKey for this endpoint and is fetched
                    // again on every attempt.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey("https://functions.example/api/CreaPrenotazione"));
                    
                    // App.PrenotazioneInCorsoNote is appended after the user's note, so note
                    // Taglio with extra Barba is sent as Taglio | Aggiunta: Barba.
                    string note = Note;
                    if (!string.IsNullOrEmpty(App.PrenotazioneInCorsoNote ))
                    {
                        note = note + " | Aggiunta: " + App.PrenotazioneInCorsoNote;
                    }

                    // The customer id is the one being booked for, and the half-slot flag is sent
                    // as 1 or 0.
                    Dictionary<string, string> parametri = (new Dictionary<string, string>
                    {
                        { "tipo", "S" },
                        { "creatore", "C" },
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { nomeChiave, valoreCampo },
                        { "id_disponibilita", elencoDisponibilita },
                        { "note", note },
                        { "InizioMezzaFascia", inizioMezzaFascia ? "1" : "0" },
                        { "id_prenotazionepacchetto", ID_PrenotazionePacchetto.ToString() }
                    });

                    // App.Qualunque is sent as the text True or False.
                    if (App.Qualunque)
                    {
                        parametri.Add("qualunque", "True");
                    }
                    else
                    {
                        parametri.Add("qualunque", "False");
                    }

                    // The dictionary serializes to a flat JSON object whose values are all
                    // strings.
                    var json = JsonConvert.SerializeObject(parametri);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    // PostAsync does not throw on an error status, so an error body reaches
                    // DoConferma as text without OK.
                    risultato = await (await client.PostAsync(string.Format("https://functions.example/api/CreaPrenotazione"), content)).Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Annulla is re-enabled and the waiting flag cleared on both success and failure,
            // before any rethrow.
            IsWaiting = false;
            IsEnabledAnnulla = true;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | Conferma | KO");
                throw error;
            }
            else
            {
                return risultato;
            }
        }
        /// <summary>
        /// Same retry wrapper as ScriviConferma, used for the package header record; a final
        /// failure yields an empty string, which DoConferma reads as having no package id.
        /// </summary>
        private async Task<string> ScriviPrenotazionePacchetto(int ID_PrestazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto");

            return (await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviPrenotazionePacchetto2(ID_PrestazionePacchetto))).Result ?? "";
        }
        /// <summary>
        /// Posts the package service id and returns the raw reply, which DoConferma expects to hold
        /// OK and the new id after a pipe. The button flags are handled as in ScriviConferma2, and
        /// errors are rethrown for the retry policy.
        /// </summary>
        private async Task<string> ScriviPrenotazionePacchetto2(int ID_PrestazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2");

            IsWaiting = true;
            IsEnabledConferma = false;
            IsEnabledAnnulla = false;
            string risultato = "";
            if (Note == null)
            {
                Note = "";
            }
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey("https://functions.example/api/CreaPrenotazionePacchetto"));

                    var parametri = new Dictionary<string, string>
                    {
                        { "id_prestazionepacchetto", ID_PrestazionePacchetto.ToString() }
                    };

                    var json = JsonConvert.SerializeObject(parametri);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(string.Format("https://functions.example/api/CreaPrenotazionePacchetto"), content)).Content.ReadAsStringAsync();
                    
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;
            IsEnabledAnnulla = true;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2 | KO");
                throw error;
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Records the payment on the server through the retry wrapper.
        /// </summary>
        private async Task PrenotazionePagata()
        {
            Analytics.TrackEvent("PrenotaConferma | PrenotazionePagata");

            string risposta = await ScriviPrenotazionePagata();
            if (risposta != "")
            {
                risposta.Contains("OK");
            }
        }

        /// <summary>
        /// Same retry pattern as the other calls; a final failure returns an empty string.
        /// </summary>
        private async Task<string> ScriviPrenotazionePagata()
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePagata");

            return (await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviPrenotazionePagata2())).Result ?? "";
        }
        /// <summary>
        /// Posts the booking id and the amount computed by ConfermaEPaga. Only the waiting flag
        /// changes here; the buttons keep their state.
        /// </summary>
        private async Task<string> ScriviPrenotazionePagata2()
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePagata2");

            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var url = @"https://functions.example/api/PrenotazionePagata";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                        
                    var parametri = new Dictionary<string, string>
                    {
                        { "id", _id_Prenotazione.ToString() },
                        { "importo", importoDaPagare.ToString() }
                    };

                    var json = JsonConvert.SerializeObject(parametri);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(string.Format(url), content)).Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | PrenotazionePagata | KO");
                throw error;
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Adds one event to the chosen device calendar, spanning the booking's total service time
        /// with up to two reminders. It then caches the link between the event and the booking.
        /// </summary>
        private async Task ScriviEventoNelCalendario(string TestoAggiuntivo)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviEventoNelCalendario");

            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;
                // The start combines the booking date with the slot's start hours and minutes. The
                // end adds the sum of all service durations, so services of 30 and 45 minutes
                // starting at 15:30 end at 16:45.
                DateTime _tempDataOra = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                
                //salva i due valori dei promemoria
                List<CalendarEventReminder> Reminders = new List<CalendarEventReminder>();

                // Each reminder is added only when it is enabled and has a positive minute count,
                // and its minutes are stored in Settings as the default for the next booking.
                CalendarEventReminder r1 = new CalendarEventReminder();
                if (AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    r1.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    Reminders.Add(r1);
                    ObneLin.Helpers.Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }

                CalendarEventReminder r2 = new CalendarEventReminder();
                if (AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    r2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    Reminders.Add(r2);
                    ObneLin.Helpers.Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }

                CalendarEvent calendarEvent = new CalendarEvent
                {
                    Name = PrestazioneScelta + " da " + ObneLin.Helpers.Settings.NomeBarbiere,
                    Start = _tempDataOra,
                    End = _tempDataOra.AddMinutes(ElencoPrestazioni.Sum(x => x.NMinuti)),
                    Location = App.BarbiereIndirizzo,
                    Description = TestoAggiuntivo
                };

                // Reminders are attached only when at least one exists.
                if (Reminders.Count > 0)
                {
                    calendarEvent.Reminders = Reminders;
                }

                // Finds the chosen calendar's index by name; if no calendar has that name, nothing
                // is written.
                bool CalendarioTrovato = false;
                int i = 0;
                foreach (Calendar cal in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == cal.Name)
                    {
                        CalendarioTrovato = true;
                        break;
                    }
                    i++;
                }
                if (CalendarioTrovato)
                {
                    // Saves the name as the preferred calendar that LeggiCalendari picks next
                    // time.
                    Settings.NomeCalendario = NomeCalendarioScelto;
                    await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[i], calendarEvent);

                    //Scrive su MonkeyCache l'ID_Evento_Nel_Calendario e l'ID_Prenotazione
                    if (calendarEvent.ExternalID != null && calendarEvent.ExternalID != "")
                    {
                        // When the event comes back with an ExternalID, the booking is linked to
                        // that calendar event in MonkeyCache, keyed by the booking id as text.
                        PrenotazioneInCalendario _prenotazioneInCalendario = new PrenotazioneInCalendario();
                        _prenotazioneInCalendario.NomeCalendario = ObneLin.Helpers.Settings.NomeCalendario;
                        _prenotazioneInCalendario.ID_PrenotazioneInCalendario = calendarEvent.ExternalID;
                        _prenotazioneInCalendario.ID_Prenotazione = _id_Prenotazione;
                        // The cache entry expires one day after the whole days left until the
                        // appointment: 3 days and 2 hours ahead gives 3, so it expires in 4 days,
                        // and less than a day ahead gives 1 day.
                        int NGiorni = (_tempDataOra - DateTime.Now).Days;
                        if (_prenotazioneInCalendario != null)
                        {
                            Barrel.Current.Add(key: _id_Prenotazione.ToString(), data: _prenotazioneInCalendario, expireIn: TimeSpan.FromDays(NGiorni + 1));
                        }

                    }
                }
                IsWaiting = false;
            }
        }

        /// <summary>
        /// Asks for calendar access when needed, then fills _elencoCalendari and
        /// ElencoNomiCalendari with the editable calendars and preselects one: the only one, else
        /// the name saved in Settings, else the first. Any error or refusal hides the calendar
        /// option; an Unknown status leaves the visibility as it was.
        /// </summary>
        private async Task LeggiCalendari()
        {
            Analytics.TrackEvent("PrenotaConferma | LeggiCalendari");

            try
            {
                Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // Whether or not a rationale should be shown, the permission is requested the
                    // same way.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar))
                    {
                        status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                    }
                    else
                    {
                        status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                    }
                }
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    try
                    {
                        var calendars = await CrossCalendars.Current.GetCalendarsAsync();
                        _elencoCalendari.Clear();

                        // Only calendars that accept new events are kept, so the index that
                        // ScriviEventoNelCalendario finds by name points at a writable calendar.
                        _elencoCalendari = new List<Calendar>(calendars.Where(item => item.CanEditEvents));

                        ElencoNomiCalendari = new List<string>();
                        foreach (Calendar c in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(c.Name);
                        }

                        // With no editable calendar the option is hidden, since none could be
                        // chosen; with exactly one, that calendar is picked without asking.
                        if (_elencoCalendari.Count == 0)
                        {
                            //Se non ci sono calendari non devo far visualizzare 
                            //l'opzione in finestra perchè non successivamente non
                            //posso selezionarne uno
                            IsVisibleCalendario = false;
                            return;
                        }
                        if (_elencoCalendari.Count == 1)
                        {
                            //Se c'è solo un calendario devo impostare quel valore in NomeCalendarioScelto
                            NomeCalendarioScelto = _elencoCalendari[0].Name;
                            return;
                        }
                        
                        //se esiste un calendario impostato come predefinito lo devo impostare qui in NomeCalendarioScelto
                        
                        bool CalendarioTrovato = false;
                        int j = 0;
                        // A stored name is used only if a calendar with that name still exists;
                        // otherwise the first calendar is chosen.
                        if (Settings.NomeCalendario != "")
                        {
                            foreach (Calendar cal in _elencoCalendari)
                            {
                                if (cal.Name == Settings.NomeCalendario)
                                {
                                    CalendarioTrovato = true;
                                    break;
                                }
                                j++;
                            }
                        }
                        if (CalendarioTrovato)
                        {
                            NomeCalendarioScelto = _elencoCalendari[j].Name;
                            return;
                        }
                        NomeCalendarioScelto = _elencoCalendari[0].Name;
                        return;
                    }
                    catch (FeatureNotSupportedException)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (FeatureNotEnabledException)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (PermissionException)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Exception)
                    {
                        IsVisibleCalendario = false;
                    }
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    IsVisibleCalendario = false;
                }
            }
            catch (Exception)
            {
                IsVisibleCalendario = false;
            }
        }

        /// <summary>
        /// Fetches the phone number stored for App.ID_ClienteNeutro, retrying like the other calls.
        /// If every attempt fails, an alert is shown, and the empty result then makes
        /// InitializeAsync ask for the number.
        /// </summary>
        private async Task<string> VerificaNCellularePresente1()
        {
            Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente1");

            var res = await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await VerificaNCellularePresente2());
            // Failure is detected from the captured outcome, since ExecuteAndCaptureAsync does not
            // throw.
            if (res.Outcome == OutcomeType.Failure)
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente,AppResources.AssociaClienteMsg, AppResources.AlertOK);
            return res.Result ?? "";
        }
        /// <summary>
        /// Returns the raw reply, which InitializeAsync treats as the phone number; an empty reply
        /// means no number is stored.
        /// </summary>
        private async Task<string> VerificaNCellularePresente2()
        {
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = @"https://functions.example/api/VerificaNCellularePresente";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var ParametriDaLeggere = new Dictionary<string, string>
                            {
                                { "id", App.ID_ClienteNeutro.ToString() }
                            };

                    var json = JsonConvert.SerializeObject(ParametriDaLeggere);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(string.Format(url), content)).Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente2 | KO");
                throw error;
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Saves a phone number for App.ID_ClienteNeutro under the usual retry policy; the captured
        /// outcome is not returned, so the caller never learns of a final failure.
        /// </summary>
        private async Task ScriviDatiCliente(string ncellulare)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente");

            await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviDatiCliente2(ncellulare));
        }
        /// <summary>
        /// Posts the number with noverificacellulare set to X and returns OK without reading the
        /// reply's content.
        /// </summary>
        private async Task<string> ScriviDatiCliente2(string ncellulare)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2");

            IsWaiting = true;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var url = @"https://functions.example/api/ModificaClienteNeutro";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var ParametriDaLeggere = new Dictionary<string, string>
                        {
                            { "id", App.ID_ClienteNeutro.ToString() },
                            { "ncellulare", ncellulare },
                            { "noverificacellulare", "X" }
                        };

                    var json = JsonConvert.SerializeObject(ParametriDaLeggere);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    await (await client.PostAsync(string.Format(url), content)).Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2 | KO");
                throw error;
            }
            else
            {
                return "OK";
            }
        }

        /// <summary>
        /// Sets the logged-in customer's password through the retry policy; as with
        /// ScriviDatiCliente, a final failure is only captured.
        /// </summary>
        private async Task ScriviPasswordCliente(string password)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPasswordCliente");

            await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviPasswordCliente2(password));
        }
        private async Task<string> ScriviPasswordCliente2(string password)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPasswordCliente2");

            IsWaiting = true;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var url = @"https://functions.example/api/ModificaCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var ParametriDaLeggere = new Dictionary<string, string>
                        {
                            { "id", App.ID_Cliente.ToString() },
                            { "password", password }
                        };

                    var json = JsonConvert.SerializeObject(ParametriDaLeggere);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    await (await client.PostAsync(string.Format(url), content)).Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | ScriviPasswordCliente2 | KO");
                throw error;
            }
            else
            {
                //Ricarico DatiCliente
                string key = "LeggiDatiCliente|" + App.ID_Cliente.ToString();
                // After a successful post, the cached customer data is emptied so the next read
                // fetches it fresh.
                Barrel.Current.Empty(key: key);

                return "OK";
            }
        }

        /// <summary>
        /// Maps an availability id to its station id. Result is 0 after a captured failure, which
        /// DoConferma reads as no station found.
        /// </summary>
        private async Task<int> LeggiIDPostazioneDaIDDisponibilita(int ID_Disponibilita)
        {
            Analytics.TrackEvent("PrenotaConferma | LeggiIDPostazioneDaIDDisponibilita");

            return (await Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await LeggiIDPostazioneDaIDDisponibilita2(ID_Disponibilita))).Result;
        }

        private async Task<int> LeggiIDPostazioneDaIDDisponibilita2(int ID_Disponibilita)
        {
            Analytics.TrackEvent("PrenotaConferma | LeggiIDPostazioneDaIDDisponibilita2");

            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey("https://functions2.example/api/LeggiIDPostazioneDaIDDisponibilita"));

                    var parametri = new Dictionary<string, string>
                    {
                        { "id", ID_Disponibilita.ToString() }
                    };

                    var json = JsonConvert.SerializeObject(parametri);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(string.Format("https://functions2.example/api/LeggiIDPostazioneDaIDDisponibilita"), content)).Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | LeggiIDPostazioneDaIDDisponibilita2 | KO");
                throw error;
            }
            else
            {
                int _ID_Postazione = 0;
                // A reply that is not a whole number gives 0.
                int.TryParse(risultato, out _ID_Postazione);
                return _ID_Postazione;
            }
        }

        /// <summary>
        /// Prism calls this with the parameters from the previous page. It sets up the countdown
        /// and reads the required Prestazioni, ID_ClienteCheStaPrenotando, Data and Fascia values,
        /// going back if any is missing or the service list is empty. It then fills the display
        /// fields, marks the current step, loads calendars and saved reminder defaults, and decides
        /// which confirm buttons show. Finally it makes sure a phone number and a real name exist
        /// before starting the timer.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            // A non-zero barber timer turns the countdown on with that many seconds and a fresh
            // Stopwatch, which is started only at the end of this method.
            if (_timerValue != 0)
            {
                //il timer ha il valore di xx secondi che vengono sottratti ad ogni fase di scelta
                TimerIsActive = true;
                IsVisibleNotifica = false;
                IsVisibleCalendario = false;
                IsVisibleClockBlack = true;
                Stopwatch = new Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;
                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
            }
            else
            {
                TimerIsActive = false;
                IsVisibleNotifica = true;
                IsVisibleCalendario = true;
            }

            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                // Optional values are copied only when present; otherwise the fields keep their
                // defaults.
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }

            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }

            // One service shows its own description and image; several show a generic label, a
            // shared image and the full list with one description per line.
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                    return;
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    PrestazioneScelta = ElencoPrestazioni[0].Descrizione;
                    Immagine = ElencoPrestazioni[0].Immagine;
                }
                else
                {
                    PrestazioneScelta = AppResources.Varie;
                    Immagine = "resource://ObneLin.Resources.many.svg";
                    StringBuilder sb = new StringBuilder();
                    foreach(Prestazione p in ElencoPrestazioni)
                    {
                        sb.Append(p.Descrizione + System.Environment.NewLine);
                    }
                    PrestazioneSceltaCompleta = sb.ToString();
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                // A missing customer id also sends the user back.
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            // Builds the date header. Today, tomorrow and the day after get their resource word in
            // front of the long date. Any other day gets the short weekday with dd/MM in the
            // header and only the long date in the body.
            if (parameters.ContainsKey("Data"))
            {
                Data = (DateTime)parameters["Data"];
                DataVisualizzata = Data.ToString("dd/MM"); 
                if ((Data.Date == DateTime.Today))
                {
                    DataVisualizzata = AppResources.Oggi;
                    DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                }
                else
                {
                    if ((Data.Date == DateTime.Today.AddDays(1)))
                    {
                        DataVisualizzata = AppResources.Domani;
                        DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                    }
                    else
                    {
                        if ((Data.Date == DateTime.Today.AddDays(2)))
                        {
                            DataVisualizzata = AppResources.Dopodomani;
                            DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                        }
                        else
                        {
                            DataVisualizzata = Data.ToString("ddd dd/MM");
                            DataVisualizzataCorpo = Data.ToString("dddd dd MMMM yyyy");
                        }
                    }
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
                // The slot's Descrizione is shown as the booking time.
                Ora = _fascia.Descrizione;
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

            // A Postazione key holding null leaves the station hidden; an empty colour falls back
            // to 000000.
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
                if (postazioneScelta != null)
                {
                    Postazione = postazioneScelta.Descrizione;
                    IsVisiblePostazione = true;
                    ColorePostazione = postazioneScelta.Colore;
                    if (ColorePostazione == "")
                    {
                        ColorePostazione = "000000";
                    }
                }
            }

            // Makes sure the step list has an entry at App.NStepPrenotazione: with 3 entries and
            // the counter at 3, a fourth is added so the index below is valid. The current step is
            // then painted with PrimaryColor.
            if (ListaStepsDaVisualizzare.Count == App.NStepPrenotazione)
            {
                ListaStepsDaVisualizzare.Add(new Step { Descrizione = "", IsActive = false, Colore = Color.Black, Opacity = 0.5f });
            }
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            // Both sections are shown here whatever the timer branch above chose; LeggiCalendari
            // may hide the calendar section again.
            IsVisibleCalendario = true;
            IsVisibleNotifica = true;
            await LeggiCalendari();

            // Notifications and calendar writing start enabled, with the minute counts saved from
            // earlier bookings.
            AttivaNotifica = true;
            NMinutiNotifica = ObneLin.Helpers.Settings.NMinutiAvviso; 

            AttivaCalendario = true;
            AttivaPrimaNotificaCalendario = true;
            NMinutiPrimaNotificaCalendario = ObneLin.Helpers.Settings.NMinutiPrimoAvvisoCalendario; 
            AttivaSecondaNotificaCalendario = true;
            NMinutiSecondaNotificaCalendario = ObneLin.Helpers.Settings.NMinutiSecondoAvvisoCalendario; 

            // An empty business account offers only plain confirmation. Otherwise Conferma e Paga
            // appears when deposits plus prices exceed zero, and any deposit hides the plain
            // confirm button so that the deposit has to be paid.
            PayPalBusiness = await LeggiInformazioniMancanti.LeggiPayPalBusinessBarbiere();
            if (!String.IsNullOrEmpty(PayPalBusiness))
            {
                if ((ElencoPrestazioni.Sum(x => x.Caparra) + ElencoPrestazioni.Sum(x => x.Prezzo)) > 0)
                {
                    IsVisibleConfermaEPaga = true;
                }
                esisteCaparra = ElencoPrestazioni.Any(p => p.Caparra > 0);
                if (esisteCaparra)
                {
                    IsVisibleConferma = false;
                }
                else
                {
                    IsVisibleConferma = true;
                }
            }
            else
            {
                IsVisibleConferma = true;
                IsVisibleConfermaEPaga = false;
            }

            // The customer section is shown only for accounts of type B.
            IsVisibleCliente = App.TipoAccount == "B" ? true : false;
            IsEnabledConferma = true;

            // Set when returning from the calendar picker; it overrides the calendar that
            // LeggiCalendari preselected.
            if (parameters.ContainsKey("Calendario"))
            {
                NomeCalendarioScelto = parameters["Calendario"].ToString();
            }

            // Hides the loader before the prompts below.
            IsWaiting = false;
            Hide();

			//Se manca il numero di cellulare lo chiede al cliente

			string nCellulare = await VerificaNCellularePresente1();
            // An empty value, including the one returned after failed retries, starts a prompt
            // that cannot be cancelled. It repeats until the text has 12 or 13 characters, such as
            // +39 followed by 9 or 10 digits, and the number is then saved for
            // App.ID_ClienteNeutro.
            if (string.IsNullOrEmpty(nCellulare))
            {
                bool ncellularenelcampo = false;
                do
                {
                    PromptResult ncellulare = await UserDialogs.Instance.PromptAsync(new PromptConfig
                    {
                        InputType = InputType.Phone,
                        OkText = AppResources.Salva,
                        Title = AppResources.AlertMsgCellularePresente,
                        Message = AppResources.InserisciNumCellulare,
                        IsCancellable = false,
                        MaxLength = 13,
                        Placeholder = "+39",
                        Text = "+39"
                    });
                    if (ncellulare.Ok && !string.IsNullOrWhiteSpace(ncellulare.Text))
                    {
                        if (ncellulare.Text.Length == 13 || ncellulare.Text.Length == 12)
                        {
                            nCellulare = ncellulare.Text;
                            ncellularenelcampo = true;
                        }
                    }
                } while (!ncellularenelcampo);

				//Salva ncellulare nel database
				ScriviDatiCliente(nCellulare);
            }

			// A customer name containing both UTENTE and APPLE, in any letter case, triggers a
			// prompt that repeats until a name without both words is entered. The new name is
			// stored in App.NomeCliente and sent to the server.
			if (App.NomeCliente.ToUpper().Contains("UTENTE") && App.NomeCliente.ToUpper().Contains("APPLE"))
			{
				bool ncellularenelcampo = false;
				do
				{
					PromptResult ncellulare = await UserDialogs.Instance.PromptAsync(new PromptConfig
					{
						InputType = InputType.Name,
						OkText = AppResources.Salva,
						Title = "Devi inserire il tuo Nome",
						Message = "Nome e Cognome",
						IsCancellable = false,
						MaxLength = 50,
						Placeholder = "Mario Rossi"
					}) ;
					if (ncellulare.Ok && !string.IsNullOrWhiteSpace(ncellulare.Text))
					{
						if (!(ncellulare.Text.ToUpper().Contains("UTENTE") && ncellulare.Text.ToUpper().Contains("APPLE")))
						{
							App.NomeCliente = ncellulare.Text;
							ncellularenelcampo = true;
						}
					}
				} while (!ncellularenelcampo);

				//Salva il nome nel database
				ScriviDatiCliente();
			}

			//Parte il timer
			if (TimerIsActive)
            {
                // The countdown starts only after every prompt is done.
                StartTimer();
            }
        }

        /// <summary>
        /// The title parameter is not passed on; the loader is shown with empty text.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
        /// <summary>
        /// Starts the stopwatch and a 100 ms UI timer that recomputes Time from the elapsed whole
        /// seconds. Below 6 seconds left the text turns red and the black clock hides; at 0 the
        /// stopwatch is reset and GoBack runs. With 60 seconds and 55.4 elapsed, Time is 5 and the
        /// text turns red.
        /// </summary>
        private void StartTimer()
        {
            // The IsRunning check keeps a second call from starting a second timer loop.
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    Time = _nSeconds - (int)Stopwatch.Elapsed.TotalSeconds;

                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.Black;
                        IsVisibleClockBlack = false;
                    }


                    if (Time == 0)
                    {
                        Stopwatch.Reset();
                        GoBack();
                        return false;
                    }
                    // Returning false ends the timer loop once any exit path has stopped the
                    // stopwatch; returning true schedules the next tick.
                    if (!Stopwatch.IsRunning)
                    {
                        return false; //timer terminato
                    }
                    return true; //lancia di nuovo il timer
                });
            }
        }

		/// <summary>
		/// Sends the logged-in customer's trimmed name under the usual retry policy; a final
		/// failure is only captured.
		/// </summary>
		private async Task ScriviDatiCliente()
		{
			Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente");

			await Policy.Handle<System.Net.WebException>()
				.Or<HttpRequestException>()
				.Or<TimeoutException>()
				.WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
				.ExecuteAndCaptureAsync(async () => await ScriviDatiCliente2());
		}
		private async Task<string> ScriviDatiCliente2()
		{
			Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2");

			IsWaiting = true;
			Exception error = null;
			try
			{
				using (var client = new HttpClient())
				{
					var url = @"https://functions.example/api/ModificaCliente";
					client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

					var ParametriDaLeggere = new Dictionary<string, string>
						{
							{ "id", App.ID_Cliente.ToString() },
							{ "descrizione", App.NomeCliente.Trim() }
						};

					var json = JsonConvert.SerializeObject(ParametriDaLeggere);
					var content = new StringContent(json, Encoding.UTF8, "application/json");

					await (await client.PostAsync(string.Format(url), content)).Content.ReadAsStringAsync();

				}
			}
			catch (Exception ex)
			{
				error = ex;
			}

			IsWaiting = false;

			if (error != null)
			{
				Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2 | KO");
				throw error;
			}
			else
			{
				//Ricarico DatiCliente
				string key = "LeggiDatiCliente|" + App.ID_Cliente.ToString();
				// Empties the cached customer data so the new name is read back on the next fetch.
				Barrel.Current.Empty(key: key);

				return "OK";
			}
		}
	}

}
