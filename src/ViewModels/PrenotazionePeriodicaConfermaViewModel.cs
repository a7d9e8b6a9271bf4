/*
 * Drives the confirmation step of a recurring booking. InitializeAsync takes the series from
 * navigation parameters: services, weekday, time slot, date range, frequency and an optional
 * station. It then makes sure a phone number is on file, asks the server how many bookings the
 * series would produce, and shows the confirm button when that count is above zero. Conferma posts
 * the same series to the server; when the signed-in client is booking for themself, it then
 * schedules a local notification and writes a device calendar event for each booking created.
 * Every server call goes through a Polly retry wrapper around a single-attempt method that raises
 * IsWaiting while it runs. GoBack and GoCalendario pass the whole page state on in navigation
 * parameters so it can be rebuilt later.
 */
using Acr.UserDialogs;
using ObneLin.Models;
using Newtonsoft.Json;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.LocalNotification;
using Plugin.Permissions;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ObneLin.Helpers;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Permission = Plugin.Permissions.Abstractions.Permission;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;


namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements IInitializeAsync, so Prism runs InitializeAsync with the navigation parameters
    /// when the page is created. The constructor only stores the navigation service and hides the
    /// confirm button.
    /// </summary>
    public class PrenotazionePeriodicaConfermaViewModel : BindableBase, IInitializeAsync
    {
        static   ILocalNotificationService NotificationCenter => Xamarin.Forms.DependencyService.Get<ILocalNotificationService>();
        private INavigationService _navigationService;
        private ImageSource _imageSourceImmagine;
        

        /// <summary>
        /// Editable device calendars found by LeggiCalendari. ElencoNomiCalendari holds their names
        /// in the same order, and ScriviEventoNelCalendario looks up the target calendar here by
        /// name.
        /// </summary>
        private List<Calendar> _elencoCalendari = new List<Calendar>();
        private bool _iswaiting;
        

        private bool _isVisibleConferma;
        private bool _isVisibleCliente;
        private bool _isPlaying;
        private bool _isVisibleCalendario;
        private bool _isVisibleNotifica;
        private bool _attivaNotifica;
        private bool _attivaCalendario;
        private bool _attivaPrimaNotificaCalendario;
        private bool _attivaSecondaNotificaCalendario;

        /// <summary>
        /// Compared with App.ID_Cliente throughout. When the two are equal the booking is for the
        /// signed-in client, which enables calendar, notification and cache handling; otherwise
        /// those are hidden and skipped.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Count returned by the server for the series. It is shown to the user and used as the
        /// total in the confirmation message after creation.
        /// </summary>
        private int _NPrenotazioniDaCreare;
        private int _nMinutiNotifica;
        private int _nMinutiPrimaNotificaCalendario;
        private int _nMinutiSecondaNotificaCalendario;
        /// <summary>
        /// Recurrence value received as "Frequenza". It is sent unchanged in both server requests
        /// and passed back on navigation.
        /// </summary>
        private int frequenza;
        private string _prestazioneScelta;
        private string _Nome_ClienteCheStaPrenotando;

        #region props visualizzazione
        /// <summary>
        /// Each read of these properties builds a new DelegateCommand around the method, with no
        /// CanExecute condition.
        /// </summary>
        public DelegateCommand CalendarioCommand => new DelegateCommand(GoCalendario);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ConfermaCommand => new DelegateCommand(Conferma);
        public DelegateCommand AnnullaCommand => new DelegateCommand(Annulla);

        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }

        public string Note     {
            get => _note;
            set => SetProperty(ref _note, value);
        }       
        public string NomeClientePerBarbiere
        {
            get => _nomeClientePerBarbiere;
            set => SetProperty(ref _nomeClientePerBarbiere, value);
        }
        public int NMinutiSecondaNotificaCalendario
        {
            get => _nMinutiSecondaNotificaCalendario;
            set => SetProperty(ref _nMinutiSecondaNotificaCalendario, value);
        }
        public bool AttivaSecondaNotificaCalendario
        {
            get => _attivaSecondaNotificaCalendario;
            set => SetProperty(ref _attivaSecondaNotificaCalendario, value);
        }
        public int NMinutiPrimaNotificaCalendario
        {
            get => _nMinutiPrimaNotificaCalendario;
            set => SetProperty(ref _nMinutiPrimaNotificaCalendario, value);
        }
        public bool AttivaPrimaNotificaCalendario
        {
            get => _attivaPrimaNotificaCalendario;
            set => SetProperty(ref _attivaPrimaNotificaCalendario, value);
        }
        public bool AttivaCalendario
        {
            get => _attivaCalendario;
            set => SetProperty(ref _attivaCalendario, value);
        }
        public int NMinutiNotifica
        {
            get => _nMinutiNotifica;
            set => SetProperty(ref _nMinutiNotifica, value);
        }
        public bool AttivaNotifica
        {
            get => _attivaNotifica;
            set => SetProperty(ref _attivaNotifica, value);
        }
        public bool IsVisibleNotifica
        {
            get => _isVisibleNotifica;
            set => SetProperty(ref _isVisibleNotifica, value);
        }
        public bool IsVisibleCalendario
        {
            get => _isVisibleCalendario;
            set => SetProperty(ref _isVisibleCalendario, value);
        }

        private string _nomeCalendarioScelto;
        public string NomeCalendarioScelto
        {
            get => _nomeCalendarioScelto;
            set => SetProperty(ref _nomeCalendarioScelto, value);
        }

        public List<string> _elencoNomiCalendari;
        public List<string> ElencoNomiCalendari
        {
            get => _elencoNomiCalendari;
            set => SetProperty(ref _elencoNomiCalendari, value);
        }

        public ImageSource Immagine
        {
            get => _imageSourceImmagine;
            set => SetProperty(ref _imageSourceImmagine, value);
        }
        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }

        public bool IsVisibleCliente
        {
            get => _isVisibleCliente;
            set => SetProperty(ref _isVisibleCliente, value);
        }
        public bool IsVisibleConferma
        {
            get => _isVisibleConferma;
            set => SetProperty(ref _isVisibleConferma, value);
        }
        
        public string Giorno
        {
            get => _giorno;
            set => SetProperty(ref _giorno, value);
        }
        public string GiornoLungo
        {
            get => _giornolungo;
            set => SetProperty(ref _giornolungo, value);
        }

        public int NPrenotazioniDaCreare
        {
            get => _NPrenotazioniDaCreare;
            set => SetProperty(ref _NPrenotazioniDaCreare, value);
        }

        public string PeriodoLungo
        {
            get => _periodoLungo;
            set => SetProperty(ref _periodoLungo, value);
        }
        public string Periodo
        {
            get => _periodo;
            set => SetProperty(ref _periodo, value);
        }
        public string Ora
        {
            get => _ora;
            set => SetProperty(ref _ora, value);
        }
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        public string PrestazioneScelta
        {
            get => _prestazioneScelta;
            set => SetProperty(ref _prestazioneScelta, value);
        }

        string _giorno;
        string _ora;
        string _periodoLungo;
        string _periodo;
        string _giornolungo;
        string _nomeClientePerBarbiere;
        string _note;
        /// <summary>
        /// Supplies both the slot description shown in Ora and the start hour and minute used for
        /// the server requests, the local notification and the calendar event.
        /// </summary>
        FasciaConNPostazioni _fascia;
        /// <summary>
        /// _inizio and _fine bound the series. A DateTime left at its default has Year 1, which
        /// InitializeAsync uses to tell whether both were received.
        /// </summary>
        DateTime _inizio;
        DateTime _fine; 
        DateTime _UltimaDataDisponibilita;       
        /// <summary>
        /// Rewritten for each created booking in ScriviDati and read by ScriviEventoNelCalendario,
        /// so it must be set before that call.
        /// </summary>
        DateTime _data;
        /// <summary>
        /// Replaced by the list received in navigation. Its count decides whether the requests
        /// carry id_prestazione or prestazioni.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>(); 
        Postazione _postazione;
        #endregion
        public PrenotazionePeriodicaConfermaViewModel(INavigationService navigationService)
        {
            // The confirm button stays hidden until ContaPossibiliPrenotazioni gets a count above
            // zero.
            IsVisibleConferma = false;
            _navigationService = navigationService;

        }
        public void GoCalendario()
        {

            // Does nothing if LeggiCalendari never filled the list, which happens when the user is
            // not the customer or permission was not granted.
            if (ElencoNomiCalendari is not null && ElencoNomiCalendari.Count > 0)
            {
                // Carries the full page state, because reaching this page again runs
                // InitializeAsync from parameters. VaiA passes along a relative route back to this
                // page.
                var nav = new NavigationParameters();
                nav.Add("Prestazioni", ElencoPrestazioni);
                nav.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                nav.Add("Fascia", _fascia);
                nav.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                nav.Add("elenco", _elencoCalendari);
                nav.Add("VaiA", "../../PrenotazionePeriodicaConferma");
                nav.Add("step", ListaStepsDaVisualizzare);
                nav.Add("Giorno", Giorno);
                nav.Add("inizio", _inizio);
                nav.Add("fine", _fine);
                nav.Add("MaxData", _UltimaDataDisponibilita);
                nav.Add("Frequenza", frequenza);
                // The station is optional and is added only when one was received, so the key is
                // present only if it was present in the incoming parameters.
                if (_postazione is not null)
                {
                    nav.Add("Postazione", _postazione);
                }
                // The returned task is not awaited, so GoCalendario returns before the popup has
                // opened.
                _navigationService.NavigateAsync("PopUpCalendari", nav);
            }
        }
        public void Annulla()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | Annulla");
            // The leading slash makes Prism navigate absolutely, replacing the navigation stack
            // with MainPage and dropping the booking pages.
            _navigationService.NavigateAsync("/MainPage");
        }
        public void GoBack()
        {
            // Rebuilds the parameters the previous page works from, with Azione set to
            // PrenotazionePeriodica; GoBackAsync hands them to that page.
            var nav = new NavigationParameters();
            nav.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            nav.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            nav.Add("Prestazioni", ElencoPrestazioni);
            nav.Add("Giorno", Giorno);
            nav.Add("Fascia", _fascia);
            nav.Add("inizio", _inizio);
            nav.Add("fine", _fine);
            nav.Add("Azione", "PrenotazionePeriodica");
            nav.Add("MaxData", _UltimaDataDisponibilita);
            nav.Add("Frequenza", frequenza);
            nav.Add("step", ListaStepsDaVisualizzare);
            if (_postazione is not null)
            {
                nav.Add("Postazione", _postazione);
            }
            // App.NStepPrenotazione indexes ListaStepsDaVisualizzare. Lowering it before going
            // back keeps the shared step index in line with the page being returned to.
            App.NStepPrenotazione -= 1;
            // Null leaves the modal choice to Prism, and false turns off the transition animation.
            _navigationService.GoBackAsync(nav, null, false);
        }
        public void Conferma()
        {
          // ScriviDati is started without being awaited, so the command returns as soon as the
          // first await inside it yields.
          ScriviDati();
        }
        async Task ScriviDati()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ScriviDati");
            // Null means the retry policy gave up or the reply was not valid JSON; an empty list
            // means the server created nothing. In both cases no message is shown and the page
            // stays open.
            var _prenotazioniCreate = await CreaPrenotazioni();

            if (_prenotazioniCreate is not null)
            {
                int conteggioPrenotazioniCreate = 0;
                conteggioPrenotazioniCreate = _prenotazioniCreate.Count;

                if (conteggioPrenotazioniCreate > 0)
                {
                    string _infoUtente = "";
                    if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                    {
                        _infoUtente = AppResources.Grazie + " " + Environment.NewLine + " " + AppResources.LePuoiVerificareNellaSezionePrenotazioni;
                    }

                    // Example: with 4 of 5 bookings created, the text is the Confermate resource,
                    // 4, the Su resource, 5 and the Prenotazioni resource. The thanks line is
                    // appended only for the signed-in client.
                    await Application.Current.MainPage.DisplayAlert(AppResources.PrenotazionePeriodica, AppResources.Confermate + " " + conteggioPrenotazioniCreate.ToString() + AppResources.Su + " " + NPrenotazioniDaCreare.ToString() + " " + AppResources.Prenotazioni + "!" + _infoUtente, AppResources.AlertOK);

                    if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                    {
                        // Ricarico la prossima prenotazione, la lista e il conteggio
                        MonkeyCache.FileStore.Barrel.Current.Empty("LeggiProssima|" + App.ID_Cliente.ToString(),
                            "ListaPrenotazioni|" + App.ID_Cliente.ToString(), "ContaProssimePrenotazioni|" + App.ID_Cliente.ToString());
                        // Each created booking gets its own notification and calendar event. _data
                        // is refreshed first because ScriviEventoNelCalendario reads it from the
                        // field rather than taking a parameter.
                        foreach (var p in _prenotazioniCreate)
                        {
                            // Seconds are dropped from the server's DataOra. Only the date part is
                            // used afterwards, since both the notification and the event take
                            // their time of day from _fascia.
                            _data = new DateTime(p.DataOra.Year, p.DataOra.Month, p.DataOra.Day, p.DataOra.Hour, p.DataOra.Minute, 0);
                        
                            // A lead time of 0 or less turns off the reminder even when
                            // AttivaNotifica is on.
                            if (AttivaNotifica == true && NMinutiNotifica > 0)
                            {

                                // The chosen lead time is saved so that InitializeAsync offers it
                                // as the default on the next booking.
                                Settings.NMinutiAvviso = NMinutiNotifica;
                                string titolo = AppResources.Prenotazione + " " + Settings.NomeBarbiere;
                                string detail =  AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. "
                                              + Settings.NomeBarbiere + AppResources.TiAspettaPer + " " + PrestazioneScelta;

                                // Example: a slot starting at 10:30 with a 15-minute lead time
                                // schedules the notification for 10:15 on the booking's day.
                                DateTime TimeToNotificate = new DateTime(_data.Year, _data.Month, _data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);

                                // Each notification is identified by its own booking's ID, so the
                                // notifications in one series carry distinct identifiers.
                                var notification = new NotificationRequest
                                {
                                    NotificationId = p.ID,
                                    Title = titolo,
                                    Description = detail,
                                    BadgeNumber = 1,
                                    Schedule = new NotificationRequestSchedule
                                    {
                                        NotifyTime = TimeToNotificate.AddMinutes(-_nMinutiNotifica),

                                    }
                                };

                                // With a Schedule set, Show queues the notification for NotifyTime
                                // instead of displaying it at once.
                                await LocalNotificationCenter.Current.Show(notification);
                            }


                            // An empty calendar name skips the event. ScriviEventoNelCalendario
                            // repeats the same check before writing.
                            if (AttivaCalendario == true && NomeCalendarioScelto != "")
                            {
                               ScriviEventoNelCalendario().Await();
                            }

                        }
                    }
                    // On iOS MainPage is pushed with a relative route; on other platforms the
                    // absolute route resets the stack.
                    if (Device.RuntimePlatform == "iOS")
                        await _navigationService.NavigateAsync("MainPage",null,null,false);
                    else
                        await _navigationService.NavigateAsync("/MainPage",null,null,false);
                }
            }
        }

        /// <summary>
        /// Retries up to 5 times, waiting 2, 4, 8, 16 and 32 seconds, but only on network or
        /// timeout exceptions, which CreaPrenotazioni2 throws with its other failures. Once the
        /// policy gives up the result is null.
        /// </summary>
        async Task<List<PrenotazioneSemplice>> CreaPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni");
            //metodo con Polly - Inizio
            return (await Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {

                    // ExecuteAndCaptureAsync keeps the final exception in the captured result
                    // instead of throwing. An exception outside the three handled types ends the
                    // call at once without retrying, and it also yields a null Result.
                    return await CreaPrenotazioni2();

                })).Result;
            //metodo con Polly - Fine
        }
        /// <summary>
        /// Sends the series parameters and returns the bookings the server created, or null if the
        /// reply is not valid JSON; a failed call is thrown to the retry policy, which gives null
        /// once it gives up. An HTTP error status is not treated as a
        /// failure here; its body goes straight to deserialization.
        /// </summary>
        async Task<List<PrenotazioneSemplice>> CreaPrenotazioni2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2");
            // IsWaiting is set on every attempt and cleared before a failure is rethrown. It is
            // therefore off while the policy waits between retries.
            IsWaiting = true;
            Exception error = null;
            // A null Note is replaced by an empty string, so the note field is always present in
            // the request body.
            if(Note is null)
            {
                Note = "";
            }
            string risultato = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string _url = "https://booking-api.example/api/CreaPrenotazionePeriodica";
                    // The key header is fetched for this URL through
                    // LeggiInformazioniMancanti.RecuperaKey on every attempt, since each attempt
                    // builds a new HttpClient.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(_url));
                    var values = new Dictionary<string, string>();

                    values.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    values.Add("id_barbiere", App.ID_Barbiere.ToString());
                    // With one service its ID goes in id_prestazione; with several, the IDs are
                    // joined into prestazioni; with none, neither field is sent.
                    if (ElencoPrestazioni.Count == 1)
                    {
                        values.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    }
                    else if (ElencoPrestazioni.Count > 1)
                    {
                        // Example: IDs 3, 8 and 12 append "3|8|12|", and removing the last
                        // character leaves "3|8|12". This branch runs only with at least two
                        // services, so the builder is never empty when it is trimmed.
                        StringBuilder sb = new StringBuilder();
                        ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => {
                            sb.Append(s.ID.ToString() + "|" );
                        });
                        sb.Remove(sb.Length - 1, 1); 
                        values.Add("prestazioni", sb.ToString());
                    }

                    // Dates travel as separate day, month and year fields, and the slot start as
                    // ora and minuti taken from _fascia.Inizio.
                    values.Add("giorno", Giorno);
                    values.Add("iniziogiorno", _inizio.Day.ToString());
                    values.Add("iniziomese", _inizio.Month.ToString());
                    values.Add("inizioanno", _inizio.Year.ToString());
                    values.Add("finegiorno", _fine.Day.ToString());
                    values.Add("finemese", _fine.Month.ToString());
                    values.Add("fineanno", _fine.Year.ToString());
                    values.Add("ora", _fascia.Inizio.Hours.ToString());
                    values.Add("minuti", _fascia.Inizio.Minutes.ToString());
                    values.Add("frequenza", frequenza.ToString());
                    values.Add("creatoda", "C");
                    values.Add("note", Note);
                    if (_postazione is not null)
                    {
                        values.Add("id_postazione", _postazione.ID.ToString());
                    }
                    // The body is a flat JSON object whose values are all strings, serialized from
                    // the dictionary.
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    // string.Format with no arguments returns the URL unchanged.
                    var response = await client.PostAsync(string.Format(_url), content);


                    var responseString = await response.Content.ReadAsStringAsync();
                    risultato = responseString;
                }
            }
            catch (Exception er)
            {
                // Any exception is held until IsWaiting has been reset, then rethrown so the retry
                // policy can decide whether to try again.
                error = er;
            }


            IsWaiting = false;

            if (error is not null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2 | KO");
                throw error;
            }

            try
            {
                // A body that is JSON null deserializes to null, which ScriviDati handles the same
                // way as a failure.
                return JsonConvert.DeserializeObject<List<PrenotazioneSemplice>>(risultato);
            }
            catch (JsonException)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2 | KO");
                return null;
            }

        }
        public async Task ContaPossibiliPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ContaPossibiliPrenotazioni");
            // Starts at 0, so an empty reply leaves the count at zero.
            int nPrenotazioni = 0;
            string risultato;

            risultato = await LeggiPossibiliPrenotazioni();
            if (risultato != "")
            {
                // TryParse sets the value to 0 when the text is not a whole number. So "7" gives
                // 7, while an error page or "7.0" gives 0 and the confirm button stays hidden.
                int.TryParse(risultato, out nPrenotazioni);
            }
            NPrenotazioniDaCreare = nPrenotazioni;

            // IsVisibleConferma is turned on only here and set false only in the constructor, so a
            // later zero count does not hide the button again.
            if (NPrenotazioniDaCreare > 0)
            {
                IsVisibleConferma = true;
            }
        }
        async Task<string> LeggiPossibiliPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni");
            //metodo con Polly - Inizio
            return (await Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {

                    // The captured result is null when the attempts failed. The ?? operator turns
                    // that into an empty string, which ContaPossibiliPrenotazioni reads as zero.
                    return await LeggiPossibiliPrenotazioni2();

                })).Result ?? "";
            //metodo con Polly - Fine
        }

        /// <summary>
        /// Uses the same request fields as CreaPrenotazioni2, without creatoda and note, so the
        /// count matches what creation would attempt. A failure is thrown to the retry policy,
        /// which gives an empty string once it gives up.
        /// </summary>
        async Task<string> LeggiPossibiliPrenotazioni2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2");
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string _url = "https://booking-api.example/api/ContaPossibiliPrenotazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(_url));
                    var values = new Dictionary<string, string>();

                    // Unlike the creation request, this body carries no id_cliente, so the request
                    // holds nothing about who is booking.
                    values.Add("id_barbiere", App.ID_Barbiere.ToString());
                    if (ElencoPrestazioni.Count == 1)
                    {
                        values.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    }
                    else if (ElencoPrestazioni.Count > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => {
                            sb.Append(s.ID.ToString() + "|");
                        });
                        sb.Remove(sb.Length - 1, 1);
                        values.Add("prestazioni", sb.ToString());
                    }

                    values.Add("giorno", Giorno);
                    values.Add("iniziogiorno", _inizio.Day.ToString());
                    values.Add("iniziomese", _inizio.Month.ToString());
                    values.Add("inizioanno", _inizio.Year.ToString());
                    values.Add("finegiorno", _fine.Day.ToString());
                    values.Add("finemese", _fine.Month.ToString());
                    values.Add("fineanno", _fine.Year.ToString());
                    values.Add("ora", _fascia.Inizio.Hours.ToString());
                    values.Add("minuti", _fascia.Inizio.Minutes.ToString());
                    values.Add("frequenza", frequenza.ToString());
                    if (_postazione is not null)
                    {
                        values.Add("id_postazione", _postazione.ID.ToString());
                    }
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(string.Format(_url), content);


                    var responseString = await response.Content.ReadAsStringAsync();
                    risultato = responseString;

                }
            }
            catch (Exception er)
            {
                error = er;
            }


            IsWaiting = false;

            if (error is not null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2 | KO");
                throw error;
            }

            // The body is returned as received. int.TryParse in ContaPossibiliPrenotazioni accepts
            // surrounding whitespace.
            return risultato;
        }
        async Task  ScriviEventoNelCalendario()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ScriviEventoNelCalendario");
            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;
                // Combines the booking day from _data with the slot start from _fascia, exactly as
                // the local notification time is built.
                var StartAt = new DateTime(_data.Year, _data.Month, _data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);

                List<CalendarEventReminder> _listaReminder = new List<CalendarEventReminder>();
                CalendarEventReminder myReminder = new CalendarEventReminder();
                // Each reminder is added only when it is switched on and set above zero minutes. A
                // chosen value is also saved in Settings as the next default.
                if (AttivaPrimaNotificaCalendario == true && NMinutiPrimaNotificaCalendario > 0)
                {
                    myReminder.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    _listaReminder.Add(myReminder);
                    Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }

                CalendarEventReminder myReminder2 = new CalendarEventReminder();
                if (AttivaSecondaNotificaCalendario == true && NMinutiSecondaNotificaCalendario > 0)
                {
                    myReminder2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    _listaReminder.Add(myReminder2);
                    Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }

                // The event lasts as long as the first service in ElencoPrestazioni. Example: a
                // 10:30 start with a 45-minute first service ends at 11:15.
                CalendarEvent _newCalendarEvent = new CalendarEvent
                {
                    Name = PrestazioneScelta + " da " + Settings.NomeBarbiere,
                    Start = StartAt,
                    End = StartAt.AddMinutes(ElencoPrestazioni[0].NMinuti),
                    Location = App.BarbiereIndirizzo,
                };
                // Reminders is assigned only when at least one reminder was built; otherwise the
                // property is left as the event created it.
                if (_listaReminder.Count > 0)
                {
                    _newCalendarEvent.Reminders = _listaReminder;
                }



                bool _nuovoCalendarioTrovato = false;
                int indiceCalendario = 0;

                // indiceCalendario ends up as the index of the calendar whose name matches. If no
                // name matches, nothing is written.
                foreach (Calendar c in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == c.Name)
                    {
                        _nuovoCalendarioTrovato = true;
                        break;
                    }
                    indiceCalendario++;
                }

                if (_nuovoCalendarioTrovato == true)
                {
                    // Saving the name lets LeggiCalendari preselect this calendar next time, when
                    // more than one is available.
                    Settings.NomeCalendario = NomeCalendarioScelto;
                    try
                    {
                        // Any failure while writing the event is caught and ignored here, and
                        // IsWaiting is still reset afterwards.
                        await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[indiceCalendario], _newCalendarEvent);
                    }
                    catch (Exception _) { }
                }
       
                IsWaiting = false;
            }
        }

        async Task LeggiCalendari()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiCalendari");
            try
            {
                // The status is checked first, and permission is requested only when it is not
                // already granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();

                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);

                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        var _calendari = await CrossCalendars.Current.GetCalendarsAsync();

                        // The list is rebuilt from editable calendars only, and the names list is
                        // filled in the same order so that positions match.
                        _elencoCalendari.Clear();
                        _elencoCalendari = new List<Calendar>(_calendari.Where(item => item.CanEditEvents == true));

                        this.ElencoNomiCalendari = new List<string>();
                        foreach (Calendar c in _elencoCalendari)
                        {

                            this.ElencoNomiCalendari.Add(c.Name);

                        }

                        // With no editable calendar the section is hidden. With exactly one, it is
                        // chosen without looking at the saved name.
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                            return;
                        }
                        else if (_elencoCalendari.Count == 1)
                        {
                            this.NomeCalendarioScelto = _elencoCalendari[0].Name;
                            return;
                        }
                        bool _calendarioTrovato = false;
                        int indiceCalendario = 0;
                        // With several, the name saved in Settings.NomeCalendario is preferred. If
                        // that name is empty or no longer present, the first calendar is taken.
                        if (Settings.NomeCalendario != "")
                        {
                            //cerco il calendario
                            foreach (Calendar c in _elencoCalendari)
                            {

                                if (c.Name == Settings.NomeCalendario)
                                {
                                    _calendarioTrovato = true;
                                    break;
                                }
                                indiceCalendario++;
                            }
                        }
                        if (_calendarioTrovato == true)
                        {
                            this.NomeCalendarioScelto = _elencoCalendari[indiceCalendario].Name;
                        }
                        else
                        {
                            this.NomeCalendarioScelto = _elencoCalendari[0].Name;
                        }


                        return;
                    }
                    catch (FeatureNotSupportedException)
                    {
                        // Every failure while reading calendars hides the calendar section. If it
                        // happens before ElencoNomiCalendari is filled, GoCalendario then does
                        // nothing.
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
                    catch (Exception ex)
                    {
                        IsVisibleCalendario = false;
                    }


                }
                else if (status != PermissionStatus.Unknown)
                {
                    IsVisibleCalendario = false;
                }
            }
            catch (Exception e)
            {
                IsVisibleCalendario = false;
            }

        }
        async Task<string> VerificaNCellularePresente1()
        {
            Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente1");
            
            //metodo con Polly - Inizio
            var res = await Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await VerificaNCellularePresente2();

                });
            // Only a failed outcome shows the alert. An empty reply returns "" without it, and in
            // both cases InitializeAsync goes on to ask for a number.
            if (res.Outcome == OutcomeType.Failure)
                await Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
            return res.Result ?? "";
            //metodo con Polly - Fine

            

        }
        async Task<string> VerificaNCellularePresente2()
        {
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string _url = "https://booking-api.example/api/VerificaNCellularePresente";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(_url));
                    var values = new Dictionary<string, string>();
                    // The check is made for App.ID_ClienteNeutro, not for the client the booking
                    // is being made for.
                    values.Add("id", App.ID_ClienteNeutro.ToString());

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(string.Format(_url), content);


                    var responseString = await response.Content.ReadAsStringAsync();
                    risultato = responseString;
                }
            }
            catch (Exception er)
            {
                error = er;
            }


            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente2 | KO");
                throw error;
            }

            // The raw body is returned, and InitializeAsync treats an empty one as no number on
            // file.
            return risultato;



        }
        async Task ScriviDatiCliente(string ncellulare)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente");
            //metodo con Polly - Inizio
            await Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    // The captured outcome is not inspected, so the method finishes the same way
                    // whether the save worked or not.
                    return await ScriviDatiCliente2(ncellulare);

                });
            //metodo con Polly - Fine

        }
        async Task<string> ScriviDatiCliente2(string ncellulare)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2");
            IsWaiting = true;
            Exception error = null;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string _url = "https://booking-api.example/api/ModificaClienteNeutro";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(_url));
                    var values = new Dictionary<string, string>();
                    values.Add("id", App.ID_ClienteNeutro.ToString());
                    // The number is the text typed in InitializeAsync's prompt, which is 12 or 13
                    // characters long.
                    values.Add("ncellulare", ncellulare);

                    values.Add("noverificacellulare", "X");
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(string.Format(_url), content);


                    var responseString = await response.Content.ReadAsStringAsync();

                }
            }
            catch (Exception er)
            {
                error = er;
            }

         
            IsWaiting = false;

            if (error is not null)
            {
                Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2 | KO");
                throw error;
            }

            // "OK" is returned whenever no exception occurred, whatever HTTP status the server
            // sent.
            return "OK";
        }
        
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }

        /// <summary>
        /// Order matters: the steps and services come first, then the series fields, then calendar
        /// setup for the signed-in client, then the phone check, and the count last, because the
        /// count request uses every field set before it.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Postazione)parameters["Postazione"];
            }
           
            // Needs "step" to have been passed with an entry at index App.NStepPrenotazione. The
            // current step is tinted with PrimaryColor at half opacity.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore               = (Xamarin.Forms.Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity              = 0.5f;                  

             if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Postazione)parameters["Postazione"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // Zero services navigates back, one service shows its own description, and several
                // show the fixed label Varie. The rest of the method continues after navigating
                // back.
                if(ElencoPrestazioni.Count==0)
                {
                   _navigationService.GoBackAsync().Await();
                }
                else if(ElencoPrestazioni.Count==1)
                {
                    PrestazioneScelta= ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    PrestazioneScelta = "Varie";
                }
            }
            else
            {
                // Without a Prestazioni parameter the page navigates back as well.
                _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Giorno"))
            {
                Giorno = parameters["Giorno"].ToString();
                // Maps the three-letter day code to its localized name. Any other code leaves
                // GiornoLungo unchanged.
                switch (Giorno)
                {
                    case "LUN":
                        GiornoLungo = AppResources.Lunedi;
                        break;
                    case "MAR":
                        GiornoLungo = AppResources.Martedi;
                        break;
                    case "MER":
                        GiornoLungo = AppResources.Mercoledi;
                        break;
                    case "GIO":
                        GiornoLungo = AppResources.Giovedi;
                        break;
                    case "VEN":
                        GiornoLungo = AppResources.Venerdi;
                        break;
                    case "SAB":
                        GiornoLungo = AppResources.Sabato;
                        break;
                    case "DOM":
                        GiornoLungo = AppResources.Domenica;
                        break;

                }

            }
            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
                Ora = _fascia.Descrizione;
            }

            if (parameters.ContainsKey("MaxData"))
            {
                _UltimaDataDisponibilita = (DateTime)parameters["MaxData"];
            }

            if (parameters.ContainsKey("inizio"))
            {
                _inizio = (DateTime)parameters["inizio"];
            }
            if (parameters.ContainsKey("fine"))
            {
                _fine = (DateTime)parameters["fine"];
            }
            // Year 1 is the default DateTime, so this runs only when both dates arrived. Example:
            // day 3 of month 2 through day 28 of month 4 gives Periodo "3/2-28/4"; PeriodoLungo
            // uses the current culture's day and month names.
            if (_inizio.Year > 1 && _fine.Year > 1)
            {
                Periodo = _inizio.Day.ToString() + "/" + _inizio.Month.ToString() + "-" + _fine.Day.ToString() + "/" + _fine.Month.ToString();
                PeriodoLungo = "da " + _inizio.ToString("dddd dd MMMM yyyy") + " a " + _fine.ToString("dddd dd MMMM yyyy");
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
                // When App.TipoAccount is "B", the booking customer's name is shown on the page.
                if (App.TipoAccount == "B")
                {
                    NomeClientePerBarbiere = _Nome_ClienteCheStaPrenotando;
                }
            }
            // Calendar and notification options are shown and preset from Settings only when the
            // signed-in client is booking for themself. LeggiCalendari may hide the calendar
            // section again.
            if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
            {
                IsVisibleCalendario = true;
                IsVisibleNotifica = true;
                await LeggiCalendari();
                // A Calendario parameter overrides the calendar that LeggiCalendari preselected.
                if (parameters.ContainsKey("Calendario"))
                {
                    NomeCalendarioScelto = parameters["Calendario"].ToString();
                }
                AttivaNotifica = true;
                NMinutiNotifica = Settings.NMinutiAvviso;
                AttivaCalendario = true;
                AttivaPrimaNotificaCalendario = true;
                NMinutiPrimaNotificaCalendario = Settings.NMinutiPrimoAvvisoCalendario;
                AttivaSecondaNotificaCalendario = true;
                NMinutiSecondaNotificaCalendario = Settings.NMinutiSecondoAvvisoCalendario;
            }
            else
            {
                IsVisibleCalendario = false;
                IsVisibleNotifica = false;

            }

            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];
            }
            if (App.TipoAccount == "B")
            {
                IsVisibleCliente = true;
            }
            else
            {
                IsVisibleCliente = false;
            }

            var _ncellulare = await VerificaNCellularePresente1();

            string ncellulare = _ncellulare;
            // Null or empty means no number is stored or the check failed.
            if (string.IsNullOrEmpty(ncellulare))
            {
                bool ncellulareOK = false;
                do
                {
                    // The prompt cannot be cancelled and repeats until the text is 12 or 13
                    // characters long. MaxLength 13 caps the input, and only the length is
                    // checked.
                    PromptResult result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                    {
                        InputType = InputType.Phone,
                        OkText = AppResources.Salva,
                        Title = AppResources.AlertMsgCellularePresente,
                        Message = AppResources.InserisciNumCellulare,
                        IsCancellable = false,
                        MaxLength = 13,

                    });
                    if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                    {
                        if (result.Text.Length == 13 || result.Text.Length == 12)
                        {
                            ncellulare = result.Text;
                            ncellulareOK = true;
                        }
                    }

                }
                while (ncellulareOK == false);

                // Not awaited, so saving the number runs alongside the count request below.
                ScriviDatiCliente(ncellulare);
            }



           // Also not awaited. InitializeAsync finishes while the count is still being fetched,
           // and the confirm button appears once a positive count arrives.
           ContaPossibiliPrenotazioni();
        }

       
        

    }
}
