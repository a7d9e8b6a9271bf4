/*
 * Drives a page that lists the current client's bookings for a past or a future window and lets
 * the client cancel one booking, cancel them all, or start a new booking. Initialize sets the
 * active period and calls CreateList, which fetches the list through LeggiPrenotazioni and sets
 * the empty-state and cancel-all flags from how many rows come back. ListaOrdinamenti is shared
 * state: whether its first entry is active decides which date range is requested. A cancellation
 * posts to a booking or a package endpoint. When the reply contains "OK", it removes local
 * notifications and any calendar event cached in the MonkeyCache barrel, and Refresh empties this
 * client's cached entries before reloading. Every request runs under a Polly retry policy;
 * IsWaiting is raised inside each attempt and lowered after the policy finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Navigation;
using System.Net.Http;
using Newtonsoft.Json;
using Polly;
using System.Collections.ObjectModel;
using ObneLin.Models;
using Plugin.Calendars;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.LocalNotification;
using MonkeyCache.FileStore;
using ObneLin.Resources;
using ObneLin.Helpers;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Prism view model. Implementing IInitialize means Initialize runs with the navigation
    /// parameters when the page is created; OnNavigatedFrom is declared but does nothing.
    /// </summary>
    public class GestionePrenotazioniViewModel : BindableBase, Prism.Navigation.IInitialize

    {
        #region DELEGATI

        /// <summary>
        /// Built on first read and kept in the field, so every later read of the property hands the
        /// binding the same command instance.
        /// </summary>
        private DelegateCommand<Ordinamento> _selOrdinamentoCommand;
        public DelegateCommand<Ordinamento> SelectOrdinamentoCommand =>
                _selOrdinamentoCommand ?? (_selOrdinamentoCommand = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));
        /// <summary>
        /// Unlike the two selection commands, these getters create a new DelegateCommand on each
        /// read.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);
        public DelegateCommand AddCommand => new DelegateCommand(() => DoAdd());
        /// <summary>
        /// The lambda awaits CancellaTutteLePrenotazioni, so the navigation in that method happens
        /// only after the whole cancel-all run has finished.
        /// </summary>
        public DelegateCommand CancellaTutteLePrenotazioniCommand => (new DelegateCommand(async () => await CancellaTutteLePrenotazioni()));
        private DelegateCommand<PrenotazioneInChiaro> _selItemCommand;
        public DelegateCommand<PrenotazioneInChiaro> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<PrenotazioneInChiaro>(SceltaEffettuata));
        #endregion
        #region PROPRIETA'

        private INavigationService _navigationService;

        /// <summary>
        /// Holds two entries: index 0 is the past period and index 1 the future one. CreateList and
        /// LeggiPrenotazioni2 read ListaOrdinamenti[0].IsActive directly, so this order must not
        /// change.
        /// </summary>
        ObservableCollection<Ordinamento> _listaOrdinamenti;
        public ObservableCollection<Ordinamento> ListaOrdinamenti
        {
            get { return _listaOrdinamenti; }
            set { SetProperty(ref _listaOrdinamenti, value); }
        }

        /// <summary>
        /// Bound busy flag. The *2 request methods set it to true and their retry wrappers set it
        /// back to false.
        /// </summary>
        bool _iswaiting;
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        /// <summary>
        /// Set from the "IsVisiblePrenota" navigation parameter in Initialize (false when the
        /// parameter is absent), and set to false in DoAdd when booking is not allowed.
        /// </summary>
        bool _isVisiblePrenota;
        public bool IsVisiblePrenota
        {
            get { return _isVisiblePrenota; }
            set { SetProperty(ref _isVisiblePrenota, value); }
        }

        /// <summary>
        /// True when the fetched list is null or has no rows; set only by CreateList.
        /// </summary>
        bool _listaVuota;
        public bool ListaVuota
        {
            get { return _listaVuota; }
            set { SetProperty(ref _listaVuota, value); }
        }

        /// <summary>
        /// CreateList sets this to true only when two or more bookings are listed; with one booking
        /// or none it stays false.
        /// </summary>
        bool _isVisibleBtnCancellaTutto;
        public bool IsVisibleBtnCancellaTutto
        {
            get { return _isVisibleBtnCancellaTutto; }
            set { SetProperty(ref _isVisibleBtnCancellaTutto, value); }
        }

        /// <summary>
        /// Filled in Initialize by a server lookup. When true, it also switches the period
        /// selection to the future entry.
        /// </summary>
        bool isVisibleStorico;
        public bool IsVisibleStorico
        {
            get { return isVisibleStorico; }
            set { SetProperty(ref isVisibleStorico, value); }
        }

        /// <summary>
        /// Re-entry guard for CreateList, kept as a plain field because the view does not bind to
        /// it.
        /// </summary>
        bool isWorking;

        /// <summary>
        /// A plain List, so the view only sees a change when a new list is assigned through this
        /// setter.
        /// </summary>
        List<PrenotazioneInChiaro> _listadavisualizzare;
        public List<PrenotazioneInChiaro> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        #endregion

        /// <summary>
        /// Both periods start inactive. Until a selection or Initialize marks one,
        /// ListaOrdinamenti[0].IsActive is false, so LeggiPrenotazioni2 requests the future window.
        /// </summary>
        public GestionePrenotazioniViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            ListaOrdinamenti = new ObservableCollection<Ordinamento>();
            ListaOrdinamenti.Add(new Ordinamento() { Descrizione = AppResources.Passato, IsActive = false, ColorePeriodo = Color.Transparent, Opacity = 0.5f, ID = 1, ColoreSfera = Color.Transparent, NProg = 1 });
            ListaOrdinamenti.Add(new Ordinamento() { Descrizione = AppResources.Futuro, IsActive = false, ColorePeriodo = Color.Transparent, Opacity = 0.5f, ID = 2, ColoreSfera = Color.Transparent, NProg = 2 });

            this.isWorking = false;

        }
        #region FUNZIONI
        /// <summary>
        /// Builds a new collection in which the chosen period is active with the app's PrimaryColor
        /// and full opacity and the other period is black at 0.5 opacity. It is assigned through
        /// the setter so the bound chooser gets the new instance. A Descrizione that matches
        /// neither resource string leaves the entries unchanged. Afterwards the list is emptied and
        /// CreateList is started without waiting for it.
        /// </summary>
        private void SceltaOrdinamentoEffettuata(Ordinamento paramData)
        {
            if (paramData.Descrizione == AppResources.Passato)
            {
                this.ListaOrdinamenti.Clear();
                ListaOrdinamenti = new ObservableCollection<Ordinamento>();
                ListaOrdinamenti.Add(new Ordinamento() { Descrizione = AppResources.Passato, IsActive = true, ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"], ID = 1, ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"], NProg = 1, Opacity = 1 });
                ListaOrdinamenti.Add(new Ordinamento() { Descrizione = AppResources.Futuro, IsActive = false, ColorePeriodo = Color.Black, Opacity = 0.5f, ID = 2, ColoreSfera = Color.Transparent, NProg = 2 });
            }
            else if (paramData.Descrizione == AppResources.Futuro)
            {
                this.ListaOrdinamenti.Clear();
                ListaOrdinamenti = new ObservableCollection<Ordinamento>();
                ListaOrdinamenti.Add(new Ordinamento() { Descrizione = AppResources.Passato, IsActive = false, ColorePeriodo = Color.Black, ID = 1, ColoreSfera = Color.Transparent, NProg = 1, Opacity = 0.5f });
                ListaOrdinamenti.Add(new Ordinamento() { Descrizione = AppResources.Futuro, IsActive = true, ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"], Opacity = 1, ID = 2, ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"], NProg = 2 });
            }
            ListaDaVisualizzare = new List<PrenotazioneInChiaro>();
            this.CreateList();
        }
        /// <summary>
        /// On iOS it navigates to the relative "MainPage". On other platforms the absolute
        /// "/MainPage" is used, which in Prism resets the navigation stack.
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
        /// The four cache keys carry the client ID, so only this client's entries are emptied; for
        /// example, client 42 clears "ListaPrenotazioni|42", "LeggiProssima|42" and so on. The list
        /// is then reloaded.
        /// </summary>
        private void Refresh()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | Refresh");

            //svuoto la cache che contiene le richieste fatte precedentemente e
            //che possono quindi non essere più valide
            string Key = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(Key);

            Key = "LeggiProssima|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(Key);

            Key = "LeggiProssimoR|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(Key);

            Key = "ContaProssimePrenotazioni|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(Key);

            CreateList();
        }
        /// <summary>
        /// AddCommand calls this with no argument, so periodica is false; the value is passed on to
        /// the booking pages as "Periodica".
        /// </summary>
        public async void DoAdd(bool periodica = false)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | DoAdd");

            // The PayPal notice is shown only on Android, and only when PayPalID has length 80,
            // differs from its starting value (or the barber name differs from its starting
            // value), and the starting PayPal ID is empty.
            if (Device.RuntimePlatform == "Android")
            {
                if (Settings.PayPalID.Length == 80)
                {
                    if (Settings.PayPalID != Settings.PayPalIDInPartenza || Settings.NomeBarbiere != Settings.NomeBarbiereInPartenza)
                    {
                        if (Settings.PayPalIDInPartenza == "")
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.PagamentoPayPal, AppResources.PagamentoPayPalMsg, AppResources.AlertOK);
                        }
                    }
                }
            }

            // The busy indicator is shown only while PossoPrenotare checks whether the client may
            // book.
            IsWaiting = true;

            Boolean ok = await LeggiInformazioniMancanti.PossoPrenotare();
            IsWaiting = false;
            if (ok)
            {
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("ID_ClienteCheStaPrenotando", App.ID_Cliente);//così so da chi arriva la prenotazione
                parameters.Add("Nome_ClienteCheStaPrenotando", App.NomeCliente);
                parameters.Add("Periodica", periodica);

                // The booking order is cached in App.OrdinePrenotazione and fetched from the
                // server only while it is null or empty.
                if (string.IsNullOrEmpty(App.OrdinePrenotazione))
                {
                    App.OrdinePrenotazione = await LeggiInformazioniMancanti.LeggiOrdinePrenotazione();
                }

                // This order code sends the client to pick a station first; any other code goes
                // straight to "Prenota".
                if (App.OrdinePrenotazione == "CHCOQUOR")
                {
                    // The station list is cached on App and reloaded when it is null or empty.
                    if (App.ElencoPostazioni == null)
                    {
                        App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                    }
                    else
                    {
                        if (App.ElencoPostazioni.Count == 0)
                        {
                            App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                        }
                    }

                    // The stations are copied into a new ObservableCollection and passed as
                    // "elencoPP", so the next page does not share the App list instance.
                    ObservableCollection<Postazione> elencoPostazioni = new ObservableCollection<Postazione>();
                    foreach (var post in App.ElencoPostazioni)
                    {
                        elencoPostazioni.Add(post);
                    }

                    parameters.Add("elencoPP", elencoPostazioni);

                    // A server setting chooses between the photo-based station picker and the
                    // plain one, and each page gets its own flag parameter.
                    Boolean sceltaPostazioneConFoto = await LeggiInformazioniMancanti.LeggiSceltaPostazioneConFotoBarbiere();
                    if (sceltaPostazioneConFoto)
                    {
                        parameters.Add("SceltaPostazioneConFoto", sceltaPostazioneConFoto);
                        await _navigationService.NavigateAsync("PrenotaSceltaPostazioneConFoto", parameters,null, false);
                    }
                    else
                    {
                        parameters.Add("SceltaPostazione", true);
                        await _navigationService.NavigateAsync("PrenotaSceltaPostazione", parameters, null, false);
                    }
                }
                else
                {
                    await _navigationService.NavigateAsync("Prenota", parameters);
                }
            }
            else
            {
                // When booking is not allowed, the book button is hidden before the alert explains
                // why.
                IsVisiblePrenota = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.NuovaPrenotazione, AppResources.NuovaPrenotazioneMsg, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Navigates to MainPage once CancellaTutto returns, whether or not the user confirmed the
        /// cancellation.
        /// </summary>
        async Task CancellaTutteLePrenotazioni()
        {
            await CancellaTutto();

            if (Device.RuntimePlatform == "iOS")
            {
                await _navigationService.NavigateAsync("MainPage");
            }
            else
            {
                await _navigationService.NavigateAsync("/MainPage");
            }
        }
        /// <summary>
        /// The user confirms once for the whole list. Each item then goes through ScriviDati in
        /// bulk mode, one after another. That branch never calls Refresh, so the list being looped
        /// over is not replaced mid-loop, and a single Refresh runs at the end.
        /// </summary>
        async Task CancellaTutto()
        {
            if (await Application.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazioneConfermaTutto, AppResources.Si, AppResources.No))
            {
                foreach (var elem in ListaDaVisualizzare)
                {
                    await ScriviDati(elem, true);
                }
                Refresh();
            }

        }
        /// <summary>
        /// The returned task is discarded, so the command returns at once while the confirmation
        /// and the request carry on.
        /// </summary>
        private void SceltaEffettuata(PrenotazioneInChiaro paramData)
        {
            _ = ScriviDati(paramData, false);
        }
        /// <summary>
        /// Locked bookings are refused with an alert in both modes; during a bulk run this shows
        /// one alert per locked item and the loop continues. A positive ID_Pacchetto sends the
        /// whole package to the package endpoint; otherwise the single booking is cancelled by its
        /// ID. Success means the reply text contains "OK", so the empty string that comes back
        /// after a failed retry policy counts as not cancelled.
        /// </summary>
        async Task ScriviDati(PrenotazioneInChiaro paramData, Boolean CancellaTutto)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | ScriviDati");

            if (paramData.Locked)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazionePrenotazioneNegata, AppResources.AlertOK);
            }
            else
            {
                if (CancellaTutto)
                {
                    String risultato = "";
                    if (paramData.ID_Pacchetto > 0)
                    {
                        risultato = await CancellaPacchetto(paramData.ID_Pacchetto);
                    }
                    else
                    {
                        risultato = await CancellaPrenotazione(paramData.ID);
                    }
                    if (risultato.Contains("OK"))
                    {
                        //cancello le notifiche locali
                        LocalNotificationCenter.Current.Cancel(paramData.ID);
                        // Notifications were scheduled under both the booking ID and its negation,
                        // so both are cancelled; for example, ID 57 cancels 57 and -57.
                        LocalNotificationCenter.Current.Cancel(paramData.ID * -1);

                        // The calendar link is cached under the booking ID as text, for example
                        // "57". Get returns null when the booking was never added to a calendar.
                        PrenotazioneInCalendario _PrenotazioneInCalendario = Barrel.Current.Get<PrenotazioneInCalendario>(paramData.ID.ToString());
                        if (_PrenotazioneInCalendario != null)
                        {
                            //cancello l'evento nel calendario
                            await CancellaInCalendario(_PrenotazioneInCalendario);
                        }
                    }

                }
                else
                {
                    // Single mode asks for its own confirmation and reloads the list only after a
                    // successful cancellation.
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazioneConferma, AppResources.Si, AppResources.No))
                    {
                        String risultato = "";
                        if (paramData.ID_Pacchetto > 0)
                        {
                            risultato = await CancellaPacchetto(paramData.ID_Pacchetto);
                        }
                        else
                        {
                            risultato = await CancellaPrenotazione(paramData.ID);
                        }
                        if (risultato.Contains("OK"))
                        {
                            //cancello le notifiche locali
                            LocalNotificationCenter.Current.Cancel(paramData.ID);
                            LocalNotificationCenter.Current.Cancel(paramData.ID * -1);

                            PrenotazioneInCalendario _PrenotazioneInCalendario = Barrel.Current.Get<PrenotazioneInCalendario>(paramData.ID.ToString());
                            if (_PrenotazioneInCalendario != null)
                            {
                                //cancello l'evento nel calendario
                                await CancellaInCalendario(_PrenotazioneInCalendario);
                            }
                            Refresh();
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Retries on WebException, HttpRequestException and TimeoutException up to 5 times,
        /// waiting 2^attempt seconds (2, 4, 8, 16, 32), so there are at most six attempts and about
        /// 62 seconds of waiting; other exception types are not retried. ExecuteAndCaptureAsync
        /// returns the final failure instead of throwing it, and its null Result becomes "".
        /// </summary>
        async Task<String> CancellaPrenotazione(Int32 ID)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CancellaPrenotazione");

            var _policy = Policy.Handle<System.Net.WebException>()
                    .Or<System.Net.Http.HttpRequestException>()
                    .Or<System.TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            var res = await _policy.ExecuteAndCaptureAsync(async () => await CancellaPrenotazione2(ID));
            // Cleared once the policy is done, not between attempts: the page's RefreshView
            // reloads the list each time IsWaiting turns true.
            IsWaiting = false;
            return res.Result ?? "";
        }

        /// <summary>
        /// Posts a JSON body with "id" and "tipo" "C", using a function key that RecuperaKey
        /// fetches for this URL. It returns the response body as text whatever the HTTP status
        /// code, so callers judge success only by its content.
        /// </summary>
        async Task<String> CancellaPrenotazione2(Int32 ID)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CancellaPrenotazione2");

            // IsWaiting is set here and cleared by CancellaPrenotazione once its policy is done,
            // so the busy indicator is cleared even when the request throws.
            IsWaiting = true;

            Exception error = null;

            String risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://bookingfunctions.example/api/CancellaPrenotazione";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    //costruisco l'oggetto Json da inserire come parametro del servizio
                    var request = new Dictionary<string, string>();
                    request.Add("id", ID.ToString());
                    request.Add("tipo", "C");
                    var dataForm = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");


                    // The response is read as a string without checking the status code.
                    var azione = await ((await client.PostAsync(string.Format(url), dataForm)).Content.ReadAsStringAsync());
                    risultato = azione;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                // The failure goes to the retry policy, which gives an empty result once it gives
                // up; callers treat that as "not cancelled".
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | ScriviDati | KO");
                throw error;
            }

            return risultato;
        
}
        /// <summary>
        /// Same retry policy and empty-string fallback as CancellaPrenotazione, but the ID is a
        /// package ID.
        /// </summary>
        async Task<String> CancellaPacchetto(Int32 ID)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CancellaPacchetto");

            var _policy = Policy.Handle<System.Net.WebException>()
                    .Or<System.Net.Http.HttpRequestException>()
                    .Or<System.TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            var res = await _policy.ExecuteAndCaptureAsync(async () => await CancellaPacchetto2(ID));
            // Cleared once the policy is done, as in CancellaPrenotazione.
            IsWaiting = false;
            return res.Result ?? "";
        }

        /// <summary>
        /// The body holds only "id"; unlike the single-booking request there is no "tipo".
        /// </summary>
        async Task<String> CancellaPacchetto2(Int32 ID)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CancellaPacchetto2");

            IsWaiting = true;

            Exception error = null;

            String risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://bookingfunctions.example/api/CancellaPrenotazioniInPacchetto";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    //costruisco l'oggetto Json da inserire come parametro del servizio
                    var request = new Dictionary<string, string>();
                    request.Add("id", ID.ToString());
                    var dataForm = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

                    var azione = await ((await client.PostAsync(string.Format(url), dataForm)).Content.ReadAsStringAsync());
                    risultato = azione;
                }

            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CancellaPacchetto2 | KO");
                throw error;
            }

            return risultato;
        }
        /// <summary>
        /// If a load is already running, the call returns at once. The active period is recorded
        /// first so it can be compared once the load ends.
        /// </summary>
        public async Task CreateList()
        {
            if (this.isWorking) return;
            this.isWorking = true;
            bool passato = ListaOrdinamenti[0].IsActive;

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CreateList");

            // LeggiPrenotazioni reads the period from ListaOrdinamenti itself, so a selection made
            // during the request can change which window is fetched.
            ListaDaVisualizzare = await LeggiPrenotazioni();

         
                if (ListaDaVisualizzare != null)
                {
                    // Count rules: 0 rows shows the empty state, 1 row hides cancel-all, and 2 or
                    // more rows shows it.
                    if (ListaDaVisualizzare.Count > 0)
                    {
                        ListaVuota = false;
                        if (ListaDaVisualizzare.Count > 1)
                        {
                            IsVisibleBtnCancellaTutto = true;
                        }
                        else
                        {
                            IsVisibleBtnCancellaTutto = false;
                        }
                    }
                    else
                    {
                        ListaDaVisualizzare.Clear();
                        ListaVuota = true;
                        IsVisibleBtnCancellaTutto = false;
                    }
                }
                else
                {
                    // A null result, from a failed request or unreadable JSON, is replaced by an
                    // empty list so the view always gets a non-null list.
                    ListaDaVisualizzare = new List<PrenotazioneInChiaro>();
                    ListaVuota = true;
                    IsVisibleBtnCancellaTutto = false;
                }

            this.isWorking = false;
            // A period chosen while this load ran was refused by the guard, so it is loaded now.
            if (ListaOrdinamenti[0].IsActive != passato)
                await CreateList();
               
        }


        /// <summary>
        /// Uses the same retry policy as the cancellations. Here Result is returned without a
        /// fallback, so a failed policy yields null.
        /// </summary>
        async Task<List<PrenotazioneInChiaro>> LeggiPrenotazioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | LeggiPrenotazioni");

            var _listaPrenotazioni = new List<PrenotazioneInChiaro>();

            var _policy = Policy.Handle<System.Net.WebException>()
                    .Or<System.Net.Http.HttpRequestException>()
                    .Or<System.TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            var res = await _policy.ExecuteAndCaptureAsync(async () => await LeggiPrenotazioni2());
            // Cleared once the policy is done, as in CancellaPrenotazione.
            IsWaiting = false;
            return res.Result;
        }

        /// <summary>
        /// The past window runs from one year before today up to yesterday. The future window runs
        /// from now to the same moment a year later. Only day, month and year are sent, so the time
        /// part is dropped and the server receives whole dates.
        /// </summary>
        async Task<List<PrenotazioneInChiaro>> LeggiPrenotazioni2()
        {
            IsWaiting = true;

            Exception error = null;

            String risultato = "";

            try
            {
                DateTime Inizio;
                DateTime Fine;

                if (ListaOrdinamenti[0].IsActive)
                {
                    Inizio = DateTime.Today.AddYears(-1);
                    Fine = DateTime.Today.AddDays(-1);
                }
                else
                {
                    Inizio = DateTime.Now;
                    Fine = Inizio.AddYears(1);
                }

                using (var client = new HttpClient())
                {
                    var url = "https://bookingfunctions.example/api/ListaPrenotazioni";

                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    //costruisco l'oggetto Json da inserire come parametro del servizio
                    var request = new Dictionary<string, string>();
                    // Each date part is sent as its own string field; for example, a start on the
                    // 5th of month 3 gives "iniziogiorno" "5" and "iniziomese" "3".
                    request.Add("id_cliente", App.ID_Cliente.ToString());
                    request.Add("iniziogiorno", Inizio.Day.ToString());
                    request.Add("iniziomese", Inizio.Month.ToString());
                    request.Add("inizioanno", Inizio.Year.ToString());
                    request.Add("finegiorno", Fine.Day.ToString());
                    request.Add("finemese", Fine.Month.ToString());
                    request.Add("fineanno", Fine.Year.ToString());
                    var dataForm = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");


                    var azione = await ((await client.PostAsync(string.Format(url), dataForm)).Content.ReadAsStringAsync());
                    risultato = azione;
                }
               
             }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CreateList | KO");
                // Once the retry policy gives up, null signals a failed read. CreateList turns it
                // into an empty list and shows the empty state.
                throw error;
            }

            // JSON is parsed after the error check and outside the policy's handled exception
            // types, so a malformed body gives null without a retry. A body of literal null also
            // gives null.
            try
            {
                return JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
            }
            catch (JsonException)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CreateList | KO");
                return null;
            }
        }
        /// <summary>
        /// Asks for calendar permission only when it has not already been granted, and does nothing
        /// unless it ends up granted. Every exception is swallowed, so a failure to remove the
        /// event never stops the cancellation flow that called it.
        /// </summary>
        async Task CancellaInCalendario(PrenotazioneInCalendario DaCancellare)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePrenotazioni | CancellaInCalendario");

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                if (status != PermissionStatus.Granted)
                {
                    var x = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);
                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        // Questo codice utilizza Nuget  Plugin.Calendars
                        var systemCalendars = await CrossCalendars.Current.GetCalendarsAsync();

                        List<Plugin.Calendars.Abstractions.Calendar> calendari = new List<Plugin.Calendars.Abstractions.Calendar>();
                        // Only calendars whose events can be edited are searched, since deletion
                        // needs write access.
                        calendari = new List<Plugin.Calendars.Abstractions.Calendar>(systemCalendars.Where(item => item.CanEditEvents));

                        // The calendar is matched by the name stored in the cache entry; if no
                        // editable calendar has that name, nothing is deleted.
                        var _CalendarioTrovato = calendari.FirstOrDefault(x => x.Name == DaCancellare.NomeCalendario);

                        if (_CalendarioTrovato != null)
                        {
                            // The event is looked up by the ID stored when it was created and then
                            // deleted from the matched calendar.
                            var evento = await CrossCalendars.Current.GetEventByIdAsync(DaCancellare.ID_PrenotazioneInCalendario);
                            await CrossCalendars.Current.DeleteEventAsync(_CalendarioTrovato, evento);
                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException)
                    {
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException)
                    {
                    }
                    catch (Xamarin.Essentials.PermissionException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }



            }
            catch (Exception)
            {

            }
        }
        #endregion


        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// IsVisiblePrenota is false unless the navigation parameters supply it. When the client
        /// may see history, the existing entries are changed in place to make future active and
        /// past dimmed. Otherwise neither entry is active, and LeggiPrenotazioni2 still requests
        /// the future window. Both branches then start CreateList.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {

            IsVisiblePrenota = false;
            if (parameters.ContainsKey("IsVisiblePrenota"))
            {
                IsVisiblePrenota = (Boolean)parameters["IsVisiblePrenota"];
            }

             IsVisibleStorico = await LeggiInformazioniMancanti.LeggiClienteVedeStorico();
            if (IsVisibleStorico)
            {
                ListaOrdinamenti[0].IsActive = false;
                ListaOrdinamenti[0].Opacity = 0.5f;
                ListaOrdinamenti[0].ColorePeriodo = Color.Black;
                ListaOrdinamenti[0].ColoreSfera = Color.Transparent;
                ListaOrdinamenti[1].IsActive = true;
                ListaOrdinamenti[1].Opacity = 1;
                ListaOrdinamenti[1].ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"];
                ListaOrdinamenti[1].ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                this.CreateList();
            }
            else
            {
                this.CreateList();
            }
            IsWaiting = false;

        }
    }



}
