/*
 * A view model for a page where the customer rates a past booking on up to four criteria.
 * Initialize awaits LeggiInformazioniMancanti.LeggiRatingBarbiere, copies four Settings flags into
 * the visibility properties, then starts LeggiProssimoRating. LeggiProssimoRating gets the
 * customer's booking list from the Barrel cache (key "LeggiProssimoR|" plus App.ID_Cliente) or
 * from a retried HTTP POST, and fills the display fields and id_prenotazione from the first item.
 * Conferma sends the four bound ratings and Annulla sends -1 for each. Both go through
 * ScriviDatiDB, which clears that cache entry, posts through ScriviDati and its retry policy, and
 * navigates to MainPage when a non-empty reply arrives. IsWaiting is true only while an HTTP
 * request is running.
 */
using Acr.UserDialogs;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using ObneLin.Views;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;
using TimeoutException = System.TimeoutException;
using Microsoft.AppCenter.Analytics;


namespace ObneLin.ViewModels
{
    /// <summary>
    /// Prism calls Initialize when the page is created with this view model, which is what starts
    /// the loading sequence.
    /// </summary>
    public class RatingPrenotazioneViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;

        public RatingPrenotazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // DataOra holds this fixed early value, with zero offset, until LeggiProssimoRating
            // copies in the time of the loaded booking.
            DataOra = new DateTimeOffset(1, 1, 1, 1, 1, 1, new TimeSpan(0));
            Prestazione = "";
            // ReplaceMap has a single entry that maps one hex color string to another; nothing in
            // this class reads it, so only bindings use it.
            ReplaceMap = new Dictionary<string, string>()
            {
                { "#7BAE79", "#FFFFFF" },

            };
        }

        public Dictionary<string, string> ReplaceMap { get; set; }

        #region Commands

        /// <summary>
        /// Each read of these expression-bodied properties builds a new DelegateCommand around the
        /// same method.
        /// </summary>
        public DelegateCommand BackCommand =>
            new DelegateCommand(GoBack);

        public DelegateCommand ConfermaCommand =>
            new DelegateCommand(Conferma);

        public DelegateCommand AnnullaCommand =>
            new DelegateCommand(Annulla);



        #endregion

        #region Properties

        /// <summary>
        /// Set true at the start of each ScriviDati2 or LeggiProssimoR2 call and false after it, so
        /// with retries it goes on and off once per attempt.
        /// </summary>
        private bool _iswaiting;

        public ImageSource ImmaginePrestazione
        {
            get { return _imagesourcePrestazione; }
            set { SetProperty(ref _imagesourcePrestazione, value); }
        }

        public ImageSource FotoProfilo
        {
            get { return _imageSourceFotoProfilo; }
            set { SetProperty(ref _imageSourceFotoProfilo, value); }
        }

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        /// <summary>
        /// The four visibility flags are copied from Settings in Initialize.
        /// </summary>
        private bool _isVisibleRatingAttenzioneEsigenzeCliente;

        public bool IsVisibleRatingAttenzioneEsigenzeCliente
        {
            get { return _isVisibleRatingAttenzioneEsigenzeCliente; }
            set { SetProperty(ref _isVisibleRatingAttenzioneEsigenzeCliente, value); }
        }

        private bool _isVisibleRatingDisponibilitaCortesia;

        public bool IsVisibleRatingDisponibilitaCortesia
        {
            get { return _isVisibleRatingDisponibilitaCortesia; }
            set { SetProperty(ref _isVisibleRatingDisponibilitaCortesia, value); }
        }

        private bool _isVisibleRatingIgiene;

        public bool IsVisibleRatingIgiene
        {
            get { return _isVisibleRatingIgiene; }
            set { SetProperty(ref _isVisibleRatingIgiene, value); }
        }

        private bool _isVisibleRatingRispettoAppuntamenti;

        public bool IsVisibleRatingRispettoAppuntamenti
        {
            get { return _isVisibleRatingRispettoAppuntamenti; }
            set { SetProperty(ref _isVisibleRatingRispettoAppuntamenti, value); }
        }

        private DateTimeOffset _dataora;

        public DateTimeOffset DataOra
        {
            get { return _dataora; }
            set { SetProperty(ref _dataora, value); }
        }

        private string _prestazione;
        public string Prestazione
        {
            get { return _prestazione; }
            set { SetProperty(ref _prestazione, value); }
        }

        private PrenotazioneInChiaro _prenotazione;

        private ImageSource _imageSourceFotoProfilo;

        private ImageSource _imagesourcePrestazione;

        /// <summary>
        /// The ratings start at 0, so Conferma sends "0" for any criterion the page never sets.
        /// </summary>
        private int _ratingIgiene;

        public int RatingIgiene
        {
            get { return _ratingIgiene; }
            set { SetProperty(ref _ratingIgiene, value);
            }
        }

        private int _ratingRispettoAppuntamenti;
        public int RatingRispettoAppuntamenti
        {
            get { return _ratingRispettoAppuntamenti; }
            set
            {
                SetProperty(ref _ratingRispettoAppuntamenti, value);
            }
        }

        private int _ratingDisponibilitaCortesia;
        public int RatingDisponibilitaCortesia
        {
            get { return _ratingDisponibilitaCortesia; }
            set
            {
                SetProperty(ref _ratingDisponibilitaCortesia, value);
            }
        }

        private int _ratingAttenzioneEsigenzeCliente;

        public int RatingAttenzioneEsigenzeCliente
        {
            get { return _ratingAttenzioneEsigenzeCliente; }
            set
            {
                SetProperty(ref _ratingAttenzioneEsigenzeCliente, value);
            }
        }



        /// <summary>
        /// Stays 0 until LeggiProssimoRating finds a booking, and ScriviDati2 sends whatever value
        /// it holds at that moment as "id".
        /// </summary>
        private int id_prenotazione = 0;

        #endregion

        #region Methods



        /// <summary>
        /// On platforms other than iOS the leading slash makes Prism navigate by absolute URI,
        /// which replaces the navigation stack with MainPage. NavigateAsync is not awaited, so
        /// GoBack returns before navigation ends.
        /// </summary>
        public void GoBack()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                _navigationService.NavigateAsync("MainPage");
            }
            else
            {
                _navigationService.NavigateAsync("/MainPage");
            }

        }

        /// <summary>
        /// Sends the four rating values as they are bound when the command runs.
        /// </summary>
        void Conferma()
        {
            Analytics.TrackEvent("RatingPrenotazione | Conferma");
            ScriviDatiDB(RatingIgiene,RatingRispettoAppuntamenti,RatingDisponibilitaCortesia,RatingAttenzioneEsigenzeCliente);
        }

        /// <summary>
        /// Sends -1 for all four criteria instead of the values on the page, through the same path
        /// as Conferma.
        /// </summary>
        async void Annulla()
        {
            Analytics.TrackEvent("RatingPrenotazione | Annulla");
            ScriviDatiDB(-1, -1, -1, -1);
        }

        /// <summary>
        /// The cached booking list is cleared before the request, even if the request then fails,
        /// so the next LeggiProssimoR call cannot return from cache a list that still holds this
        /// booking.
        /// </summary>
        async Task ScriviDatiDB(int ratingigiene, int ratingrispettoappuntamenti, int ratingdisponibilitacortesia, int ratingattenzioneesigenzecliente)
        {
            Analytics.TrackEvent("RatingPrenotazione | ScriviDatiDB");
            // This key has to match the one LeggiProssimoR builds; concatenating App.ID_Cliente
            // gives the same string as calling ToString on it there.
            var futurepreno = "LeggiProssimoR|" + App.ID_Cliente;
            Barrel.Current.Empty(futurepreno);
            string risultato;
            try
            {
                risultato = await ScriviDati(ratingigiene, ratingrispettoappuntamenti, ratingdisponibilitacortesia, ratingattenzioneesigenzecliente);
            }
            catch (Exception ex)
            {
                // A failed request is reported and the user stays on the rating screen to try again.
                await Application.Current.MainPage.DisplayAlert(AppResources.ValutazionePrestazioneNonRiuscita, ex.Message, AppResources.AlertOK);
                return;
            }
            // An empty result shows no alert and the page does not navigate, leaving the user on
            // the rating screen.
            if (risultato != "")
            {
                // This is a substring test, so any body containing "OK" anywhere, such as a JSON
                // object with an "OK" value, counts as success.
                if (risultato.Contains("OK"))
                {
                    GoBack();
                }
                else
                {
                    // Any other non-empty body is shown as the alert text, and the user is still
                    // sent to MainPage afterwards.
                    await Application.Current.MainPage.DisplayAlert(AppResources.ValutazionePrestazioneNonRiuscita, risultato, AppResources.AlertOK);
                    GoBack();
                }
            }
        }

        /// <summary>
        /// With the first attempt plus 5 retries there are up to 6 requests, and at most
        /// 2+4+8+16+32 = 62 seconds of waiting before the last exception reaches ScriviDatiDB.
        /// </summary>
        async Task<string> ScriviDati(int ratingigiene, int ratingrispettoappuntamenti, int ratingdisponibilitacortesia, int ratingattenzioneesigenzecliente)
        {
            Analytics.TrackEvent("RatingPrenotazione | ScriviDati");
            // Retries only on network, HTTP and timeout exceptions, up to 5 times with waits of 2,
            // 4, 8, 16 and 32 seconds. ScriviDati2 rethrows the exceptions it catches, so these
            // retries run on such failures.
            return await Policy.Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () =>
                {
                    return await ScriviDati2(ratingigiene, ratingrispettoappuntamenti, ratingdisponibilitacortesia, ratingattenzioneesigenzecliente);
                });
        }

        /// <summary>
        /// The server reply body is returned whatever the HTTP status code, so error text from the
        /// server reaches ScriviDatiDB and is shown in its alert.
        /// </summary>
        async Task<string> ScriviDati2(int ratingigiene, int ratingrispettoappuntamenti, int ratingdisponibilitacortesia, int ratingattenzioneesigenzecliente)
        {
            Analytics.TrackEvent("RatingPrenotazione | ScriviDati2");
            IsWaiting = true;

            Exception error = null;

            string risultato = "";

            try
            {
                // A new HttpClient is created and disposed for every attempt.
                using (var client = new HttpClient())
                {
                    var url = "https://booking-api.example/api/ScriviRating";

                    // The function key is fetched again for this URL on every attempt, before the
                    // body is built.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    // For example, id 12 with ratings 4, 5, 3 and -1 serializes to
                    // {"id":"12","ratingbarbiereigiene":"4","ratingbarbiererispettoappuntamenti":"5","ratingbarbieredisponibilitacortesia":"3","ratingbarbiereattenzioneesigenzecliente":"-1"},
                    // with every value a string.
                    var datiprenotazione = new Dictionary<string, string> {
                        { "id", id_prenotazione.ToString() },
                        { "ratingbarbiereigiene", ratingigiene.ToString() },
                        { "ratingbarbiererispettoappuntamenti", ratingrispettoappuntamenti.ToString() },
                        { "ratingbarbieredisponibilitacortesia", ratingdisponibilitacortesia.ToString() },
                        { "ratingbarbiereattenzioneesigenzecliente", ratingattenzioneesigenzecliente.ToString() } };
                    var content = new StringContent(JsonConvert.SerializeObject(datiprenotazione), Encoding.UTF8, "application/json");

                    // string.Format with no arguments returns the URL unchanged, because it
                    // contains no braces.
                    var response = await client.PostAsync(string.Format(url), content);

                    var r = await response.Content.ReadAsStringAsync();

                    risultato = r;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            };

            // IsWaiting is cleared before the error is rethrown, so the busy state ends on failure
            // too.
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("RatingPrenotazione | ScriviDati2 | KO");
                // The exception is rethrown so the retry policy and ScriviDatiDB can handle it.
                ExceptionDispatchInfo.Capture(error).Throw();
                return "";
            }
            else
            {
                return risultato;
            }
        }


        /// <summary>
        /// Only the first booking in the list is used. A null or empty list sends the user back to
        /// MainPage, because there is nothing to rate.
        /// </summary>
        async Task LeggiProssimoRating()
        {
            Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoRating");
            List<PrenotazioneInChiaro> lista = new List<PrenotazioneInChiaro>();
            lista = await LeggiProssimoR();
            if (lista != null)
            {
                if (lista.Count > 0)
                {
                    _prenotazione = lista[0];
                    DataOra = _prenotazione.DataOra;
                    Prestazione = _prenotazione.Prestazione;
                    ImmaginePrestazione = _prenotazione.Immagine;
                    id_prenotazione = _prenotazione.ID;
                }
                else
                {
                    GoBack();
                }
            }
            else
            {
                GoBack();
            }
        }


        /// <summary>
        /// When offline, a cached list is returned if one exists, even if it has expired. When
        /// online, only an unexpired cached list is returned. In every other case the server is
        /// queried with the same retry settings as ScriviDati.
        /// </summary>
        public async Task<List<PrenotazioneInChiaro>> LeggiProssimoR()
        {
            Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR");
            string futurepreno = "LeggiProssimoR|" + App.ID_Cliente.ToString();
            List<PrenotazioneInChiaro> lista = new List<PrenotazioneInChiaro>();

            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet && Barrel.Current.Exists(futurepreno))
            {
                var ret = Barrel.Current.Get<List<PrenotazioneInChiaro>>(futurepreno);
                return ret;
            }
            else
            {
                if (!Barrel.Current.IsExpired(futurepreno) && Barrel.Current.Exists(futurepreno))
                {
                    var ret = Barrel.Current.Get<List<PrenotazioneInChiaro>>(futurepreno);
                    return ret;
                }
                else
                {
                    lista = (await Policy.Handle<WebException>()
                       .Or<HttpRequestException>()
                       .Or<TimeoutException>()
                       .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                       .ExecuteAndCaptureAsync(async () =>
                       {
                           return await LeggiProssimoR2();
                       })).Result;
                    if (lista != null && lista.Count > 0)
                    {
                        // Only non-empty lists are cached, for one hour, so an empty or null
                        // result makes the next call query the server again.
                        Barrel.Current.Add(futurepreno, lista, TimeSpan.FromHours(1));
                    }
                    return lista;
                }
            }
        }

        /// <summary>
        /// The current local date and time go in as separate unpadded strings, so at 9:05 the
        /// fields ora and minuti are "9" and "5". The "senzarating" field is always "X".
        /// </summary>
        public async Task<List<PrenotazioneInChiaro>> LeggiProssimoR2()
        {
            Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR2");
            IsWaiting = true;

            Exception error = null;

            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://booking-api.example/api/ProssimaPrenotazioneCliente";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var datiprenotazione = new Dictionary<string, string> {
                        { "id_cliente", App.ID_Cliente.ToString() },
                        { "giorno", DateTime.Now.Day.ToString() },
                        { "mese", DateTime.Now.Month.ToString() },
                        { "anno", DateTime.Now.Year.ToString()},
                        { "ora",DateTime.Now.Hour.ToString()},
                        { "minuti",DateTime.Now.Minute.ToString()},
                        { "senzarating","X" } };
                    var content = new StringContent(JsonConvert.SerializeObject(datiprenotazione), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(string.Format(url), content);

                    var r = await response.Content.ReadAsStringAsync();

                    risultato = r;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            };

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR2 | KO");
                // Once the retry policy gives up, null makes LeggiProssimoRating navigate home.
                throw error;
            }
            else
            {
                // A successful response whose body does not parse as a list is treated as a
                // failure and returns null.
                try
                {
                    // The body must be a JSON array of PrenotazioneInChiaro objects; any other
                    // JSON shape raises JsonException, which is handled just below.
                    var posts = JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
                    return posts;
                }
                catch (JsonException)
                {
                    Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR2 | KO");
                    return null;
                }
            }
        }
        #endregion

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// LeggiRatingBarbiere is awaited first, so the four Settings flags are read only after it
        /// has finished. Being async void, Initialize returns to Prism at that first await.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            IsWaiting = false;


            await LeggiInformazioniMancanti.LeggiRatingBarbiere();
            IsVisibleRatingAttenzioneEsigenzeCliente = Settings.RatingBarbiereAttenzioneEsigenzeCliente;
            IsVisibleRatingDisponibilitaCortesia = Settings.RatingBarbiereDisponibilitaCortesia;
            IsVisibleRatingIgiene = Settings.RatingBarbiereIgiene;
            IsVisibleRatingRispettoAppuntamenti = Settings.RatingBarbiereRispettoAppuntamenti;

            // This call is not awaited, so Initialize finishes while the booking is still loading,
            // and the display fields keep their starting values until it arrives.
            LeggiProssimoRating();
        }
    }
}
