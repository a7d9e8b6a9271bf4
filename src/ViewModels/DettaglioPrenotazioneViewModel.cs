/*
 * Drives the booking-detail page: after a booking is confirmed it schedules local notifications,
 * can write the booking into a device calendar, and then asks for an app rating. InitializeAsync
 * must run first. It takes the booking from the "Scheda" navigation parameter, loads the writable
 * calendars through LeggiCalendari, and fills the toggles and minute counts from Settings.
 * GoCalendario hands the calendar list and the booking to a popup page, and a "Calendario"
 * parameter received on a later InitializeAsync replaces the chosen calendar. Conferma reads the
 * bound toggles and minutes, schedules notifications, calls ScriviEventoNelCalendario and leaves
 * the page. The minute values the user confirms are saved back to Settings as the next defaults.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Prism.Mvvm;
using Prism.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using MonkeyCache.FileStore;
using ObneLin.Models;
using Xamarin.Forms;
using static ObneLin.Models.PrenotazioneInChiaro;
using Microsoft.AppCenter.Analytics;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ObneLin.Views;
using Plugin.LocalNotification;
using ObneLin.Helpers;
using ObneLin.Resources;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements IInitializeAsync so that Prism awaits InitializeAsync with the navigation
    /// parameters when the page is opened.
    /// </summary>
    public class DettaglioPrenotazioneViewModel : BindableBase, IInitializeAsync
    {
        #region Private Variables

        private INavigationService _navigationService;
        /// <summary>
        /// Booking shown on the page; it is assigned only in InitializeAsync, and Conferma and
        /// ScriviEventoNelCalendario dereference it without a null check.
        /// </summary>
        private PrenotazioneInChiaro _prenotazione;
        public List<string> _elencoNomiCalendari;
        private string _nomeCalendarioScelto;
        private string _note;
        private bool _isWaiting, _isVisibleCalendario, _isVisibleNotifica;
        private bool _attivaNotifica, _attivaCalendario;
        private bool _attivaPrimaNotificaCalendario, _attivaSecondaNotificaCalendario;
        /// <summary>
        /// Copy of the booking ID, used as the notification ID (negated for the rating
        /// notification) and as the cache key for the calendar link.
        /// </summary>
        private int _id_Prenotazione;
        private int _nMinutiNotifica;
        private int _nMinutiPrimaNotificaCalendario, _nMinutiSecondaNotificaCalendario;
        /// <summary>
        /// Writable calendars found by LeggiCalendari; ElencoNomiCalendari holds their names in the
        /// same order, and the event is written to the entry whose Name equals
        /// NomeCalendarioScelto.
        /// </summary>
        private List<Calendar> _elencoCalendari = new List<Calendar>();
        private ImageSource _imageSourceImmagine;

        #endregion

        #region Services
        /// <summary>
        /// Resolved from DependencyService on every access instead of being kept in a field.
        /// </summary>
        private static ILocalNotificationService NotificationCenter
        {
            get { return Xamarin.Forms.DependencyService.Get<ILocalNotificationService>(); }
        }
        private static IRatingService RS
        {
            get { return Xamarin.Forms.DependencyService.Get<IRatingService>(); }
        }

        #endregion


        #region Command
        /// <summary>
        /// Each read of these properties builds a new DelegateCommand around the same handler, with
        /// no CanExecute condition.
        /// </summary>
        public DelegateCommand AnnullaCommand =>
           new DelegateCommand(DoAnnullaCommand);
        public DelegateCommand CalendarioCommand =>
           new DelegateCommand(GoCalendario);
        public DelegateCommand BackCommand =>
          new DelegateCommand(GoBack);
        public DelegateCommand ConfermaCommand =>
          new DelegateCommand(Conferma);
        #endregion

        #region Properties
        public ImageSource Immagine
        {
            get => _imageSourceImmagine;
            set => SetProperty(ref _imageSourceImmagine, value);
        }
        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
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
        public string NomeCalendarioScelto
        {
            get => _nomeCalendarioScelto;
            set => SetProperty(ref _nomeCalendarioScelto, value);
        }
        public List<string> ElencoNomiCalendari
        {
            get => _elencoNomiCalendari;
            set => SetProperty(ref _elencoNomiCalendari, value);
        }
        /// <summary>
        /// Set to true while ScriviEventoNelCalendario builds and writes the event, so the view can
        /// bind a busy indicator to it.
        /// </summary>
        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }
        #endregion

        #region Constructor
        public DettaglioPrenotazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        #endregion
        #region Methods


        /// <summary>
        /// Ritorna alla pagina precedente senza fare prenotazione
        /// </summary>
        public void DoAnnullaCommand()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Apre la scelta del calendario, che riapre questa pagina con il calendario scelto
        /// </summary>
        public void GoCalendario()
        {
            // The null-conditional comparison is false for a null list, so the popup opens only
            // when at least one writable calendar was found.
            if (ElencoNomiCalendari?.Count > 0)
            {
                // The booking goes under "Scheda", the key InitializeAsync requires, so the page
                // can be initialized again with the same booking; "VaiA" carries a relative route
                // for the popup.
                _navigationService.NavigateAsync("PopUpCalendari", new NavigationParameters
                {
                    { "elenco", _elencoCalendari },
                    { "VaiA", "../../DettaglioPrenotazione" },
                    { "Scheda", _prenotazione }
                });
            }
        }

        /// <summary>
        /// Ritorna alla pagina precedente
        /// </summary>
        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Legge l'elenco dei calendari Disponibili
        /// </summary>
        private async Task LeggiCalendari()
        {
            Analytics.TrackEvent("DettaglioPrenotazione | LeggiCalendari");
            try
            {
                // The permission is requested only when the current status is not already granted;
                // the result of the rationale call is not used.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);
                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }
                // An Unknown status leaves IsVisibleCalendario as InitializeAsync set it (true),
                // while any other status that is not granted hides the calendar options.
                if (status == PermissionStatus.Granted)
                {

                    try
                    {
                        var elencoC = await CrossCalendars.Current.GetCalendarsAsync();
                        _elencoCalendari.Clear();
                        // Only calendars that accept new events are kept, because the booking
                        // event is later written into one of them.
                        _elencoCalendari = new List<Calendar>(elencoC.Where(item => item.CanEditEvents == true));
                        ElencoNomiCalendari = new List<string>();
                        foreach (var item in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(item.Name);
                        }
                        // Default choice: with no calendars the options are hidden, and with one
                        // it is picked. With several, the saved Settings.NomeCalendario is used if
                        // present, so for [A, B, C] and a saved "B" the index becomes 1. A saved
                        // "Z" falls back to A.
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                        }
                        else if (_elencoCalendari.Count == 1)
                        {
                            NomeCalendarioScelto = _elencoCalendari[0].Name;
                        }
                        else
                        {
                            bool trovato = false;
                            int index = 0;
                            // An empty saved name skips the search, which leaves trovato false and
                            // selects the first calendar.
                            if (Settings.NomeCalendario != "")
                            {
                                foreach (var item in _elencoCalendari)
                                {
                                    if (item.Name == Settings.NomeCalendario)
                                    {
                                        trovato = true;
                                        break;
                                    }
                                    index += 1;
                                }
                            }
                            if (trovato)
                            {
                                NomeCalendarioScelto = _elencoCalendari[index].Name;
                            }
                            else
                            {
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                            }

                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
                    {
                        IsVisibleCalendario = false;
                        // Feature not supported on device
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException fneEx)
                    {
                        IsVisibleCalendario = false;// Feature not enabled on device
                    }
                    catch (Xamarin.Essentials.PermissionException pEx)
                    {
                        IsVisibleCalendario = false;// Permissions not granted
                    }
                    catch (Exception ex)
                    {
                        IsVisibleCalendario = false;// Okay, that is unexpected

                    }


                }
                else if (status != PermissionStatus.Unknown)
                {
                    IsVisibleCalendario = false;
                }
            }
            catch (Exception ex)
            {
                IsVisibleCalendario = false;
            }



        }

        /// <summary>
        /// Conferma la prenotazione, scrive l'evento nel calendario del telefono, crea evento per la notifica locale (prima della prenotazione e dopo l'effettuazione)
        /// </summary>
        public async void Conferma()
        {
            Analytics.TrackEvent("DettaglioPrenotazione | Conferma");

            // A notification is scheduled only when the toggle is on and the lead time is
            // positive; otherwise the previous Settings.NMinutiAvviso is kept.
            if (AttivaNotifica && NMinutiNotifica > 0)
            {
                Settings.NMinutiAvviso = NMinutiNotifica;
                var titolo = AppResources.Prenotazione + " " + Settings.NomeBarbiere;
                var testo = AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. " + Settings.NomeBarbiere + AppResources.TiAspettaPer + " " + _prenotazione.Prestazione;
                // The start time is rebuilt with seconds and fractions set to zero, so the
                // notification lands on a whole minute: a 10:30:45 start with 15 minutes gives
                // 10:15:00.
                var dataEvento = new DateTime(_prenotazione.DataOra.Year, _prenotazione.DataOra.Month, _prenotazione.DataOra.Day, _prenotazione.DataOra.Hour, _prenotazione.DataOra.Minute, 0);
                var notification = new NotificationRequest {
                    BadgeNumber = 1,
                    Description = testo,
                    Title = titolo,
                    NotificationId = _id_Prenotazione,
                    Schedule = new NotificationRequestSchedule
                    {
                        NotifyTime = dataEvento.AddMinutes(-_nMinutiNotifica)

                    }
                };
                await LocalNotificationCenter.Current.Show(notification);
            }
            // Refreshes Settings.RatingBarbiere before it is tested, so the check uses the value
            // just read.
            await LeggiInformazioniMancanti.LeggiRatingBarbiere();
            if (Settings.RatingBarbiere)
            {
                var titolo = AppResources.VerificaPrestazione;
                var testo = AppResources.VuoiValutare + " " + _prenotazione.Prestazione + AppResources.AppenaEffettuataDa + " " + Settings.NomeBarbiere + "?";
                var dataEvento = new DateTime(_prenotazione.DataOraFine.Year, _prenotazione.DataOraFine.Month, _prenotazione.DataOraFine.Day, _prenotazione.DataOraFine.Hour, _prenotazione.DataOraFine.Minute, 0);
                var notification = new NotificationRequest {
                    BadgeNumber = 1,
                    Description = testo,
                    Title = titolo,
                    NotificationId = _id_Prenotazione * -1,
                    Schedule = new NotificationRequestSchedule
                    {
                        NotifyTime = dataEvento.AddMinutes(30)

                    }
                };
                await LocalNotificationCenter.Current.Show(notification);
            }
            if (AttivaCalendario)
            {
                // When no writable calendar exists, NomeCalendarioScelto can still be null, which
                // passes this test; ScriviEventoNelCalendario then finds no matching calendar and
                // writes nothing.
                if (NomeCalendarioScelto != "")
                {
                    ScriviEventoNelCalendario();
                }
            }

            // The rating question appears after every confirmation, whatever the earlier steps
            // did; true means the user chose the accept button.
            bool result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.RecensioneApp, AppResources.ValutazioneApp, AppResources.Certo, AppResources.PiuTardi);
            if (result)
            {
                // iOS uses the in-app rating service, and every other platform opens the store
                // page through the system launcher.
                if (Device.RuntimePlatform == "iOS")
                {
                    Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | iOS");
                    RS.ShowRatingPrompt();
                }
                else
                {
                    Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | Android");

                    await Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=it.example.obnelin"));
                }
            }

            // Leaves the page once the notifications, the calendar step and the rating question
            // have been handled.
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Scrive l'evento nel calendario del telefono
        /// </summary>
        private async Task ScriviEventoNelCalendario()
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviEventoNelCalendario");
            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;
                // Start and end get the same truncation to whole minutes as the notifications in
                // Conferma.
                var _tempDataOra = new DateTime(_prenotazione.DataOra.Year, _prenotazione.DataOra.Month, _prenotazione.DataOra.Day, _prenotazione.DataOra.Hour, _prenotazione.DataOra.Minute, 0);
                var _tempDataOraFine = new DateTime(_prenotazione.DataOraFine.Year, _prenotazione.DataOraFine.Month, _prenotazione.DataOraFine.Day, _prenotazione.DataOraFine.Hour, _prenotazione.DataOraFine.Minute, 0);

                List<CalendarEventReminder> reminders = new List<CalendarEventReminder>();
                // Each reminder is added only when its toggle is on and its minutes are positive,
                // and those minutes become the new default. With 60 and 0, the event gets a single
                // one-hour reminder.
                CalendarEventReminder reminder1 = new CalendarEventReminder();
                if (AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    reminder1.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    reminders.Add(reminder1);
                    Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }

                CalendarEventReminder reminder2 = new CalendarEventReminder();
                if (AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    reminder2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    reminders.Add(reminder2);
                    Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }



                var calendarEvent = new CalendarEvent
                {
                    Name = _prenotazione.Prestazione + " " + AppResources.DaMinuscolo + " " + Settings.NomeBarbiere,
                    Start = _tempDataOra,
                    End = _tempDataOraFine,
                    Location = App.BarbiereIndirizzo,

                };
                // Reminders are assigned only when at least one exists; otherwise the event keeps
                // its own default.
                if (reminders.Count > 0)
                {
                    calendarEvent.Reminders = reminders;
                }
                // Linear search by name, so when two calendars share a name the first one is used.
                bool trovato = false;
                int index = 0;
                foreach (var item in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == item.Name)
                    {
                        trovato = true;
                        break;
                    }
                    index += 1;
                }
                if (trovato)
                {
                    // Saving the name makes LeggiCalendari preselect this calendar the next time
                    // the page opens.
                    Settings.NomeCalendario = NomeCalendarioScelto;
                    await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[index], calendarEvent);
                    // ExternalID is read from the event after AddOrUpdateEventAsync, and the link
                    // is cached only when it is non-empty.
                    var id_prenotazioneInCalendario = calendarEvent.ExternalID;
                    if (id_prenotazioneInCalendario != null && id_prenotazioneInCalendario != "")
                    {
                        PrenotazioneInCalendario prenotazioneInCalendario = new PrenotazioneInCalendario() { NomeCalendario = Settings.NomeCalendario, ID_PrenotazioneInCalendario = calendarEvent.ExternalID, ID_Prenotazione = _id_Prenotazione };
                        // TimeSpan.Days truncates: a start 3 days and 5 hours away gives 3, so the
                        // cache entry expires after 4 days, past the day of the booking.
                        var elapsedTime = (_tempDataOra - DateTime.Now).Days;
                        // Keyed by the booking ID as a string, so the calendar event can later be
                        // found from the booking alone.
                        Barrel.Current.Add(_id_Prenotazione.ToString(), prenotazioneInCalendario, TimeSpan.FromDays(elapsedTime + 1));
                    }
                }

                IsWaiting = false;
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Metodo richiamato all'apertura della pagina per ricevere parametri e impostare variabili
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                // A value under "Scheda" that is not a PrenotazioneInChiaro makes this cast throw.
                _prenotazione = (PrenotazioneInChiaro)parameters["Scheda"];
                _id_Prenotazione = _prenotazione.ID;
                IsVisibleNotifica = true;
                IsVisibleCalendario = true;
                await LeggiCalendari();
                // Applied after LeggiCalendari, so a calendar chosen in the popup replaces the
                // default that LeggiCalendari picked.
                if (parameters.ContainsKey("Calendario") && parameters["Calendario"].ToString() != "")
                {
                    NomeCalendarioScelto = parameters["Calendario"].ToString();
                }
                // Every toggle is switched on each time the page initializes, and the minute
                // counts are reloaded from Settings.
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
                // Without a booking nothing on the page can be confirmed, so it navigates straight
                // back.
                await _navigationService.GoBackAsync();
            }


        }
        #endregion
    }
}
