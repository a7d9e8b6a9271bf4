/*
 * Runs the booking step where the customer picks a day-and-station entry and then a time band. It
 * builds the list of entries, loads the free and occupied bands for the selected entry from a
 * remote function, and passes the choice to the next page. InitializeAsync must run first: it
 * checks the navigation parameters, fills PostazioniDaVisualizzare, selects the first entry and
 * may start a countdown. Selecting an entry, whether by tap, by initialization or by the countdown
 * reaching zero, calls ChiediFasceDisponibili and then ChiediFasceOccupate. Each of these goes
 * through a Polly retry wrapper around a single HTTP POST attempt. The shared step list and
 * App.NStepPrenotazione carry booking progress from page to page.
 */
using ObneLin.Models;
using ObneLin.Views;
using ObneLin.Resources;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using ObneLin.Helpers;
using Polly;
using Microsoft.AppCenter.Analytics;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the incoming navigation parameters. The ILoaderInterface
    /// members forward to the platform loader resolved through DependencyService.
    /// </summary>
    public class PrenotaQuandoViewModel : ChildBaseViewModel, Prism.Navigation.IInitializeAsync, ILoaderInterface
    {
        readonly INavigationService _navigationService;
        private bool _sceltaPostazioneConFoto;
        private bool _iswaiting;
        private bool _isEmptyList ;
        private bool _isVisibleSeSiLibera ;
        private bool _isVisibleList ;
        private bool _timerIsActive;
        private bool _isVisibleClockBlack ;
        /// <summary>
        /// Required by InitializeAsync, which navigates back without it. It is sent as id_cliente
        /// in both band requests and forwarded to every page this one opens.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        private int _time;
        private int _timerValue;
        /// <summary>
        /// Countdown length in seconds, copied from _timerValue. Each tick shows _nSeconds minus
        /// the stopwatch's elapsed whole seconds.
        /// </summary>
        int _nSeconds;
        private string _Nome_ClienteCheStaPrenotando;

        private ObservableCollection<FasciaConNPostazioni> _listaDisponibili;
        /// <summary>
        /// Occupied bands that are not also offered as free for the selected entry.
        /// ChiediFasceOccupate rebuilds it on each load, and GoSeSiLibera appends an aggregate
        /// entry to it before passing it on.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listaOccupate;
        private DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;

        /// <summary>
        /// Raw result of the last free-band request, sentinel entry included. ListaDisponibili
        /// receives a copy only when real bands came back.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
        private ObservableCollection<Postazione> _postazioniDaVisualizzare ;
        /// <summary>
        /// The highlighted day-and-station entry. It is a plain field, so changes to it raise no
        /// property notification. Its Giorno and ID drive the band requests and Chips.
        /// </summary>
        public Postazione PostazioneSelezionata;
        /// <summary>
        /// Services chosen on the previous page. InitializeAsync makes sure the list is non-empty,
        /// and both the '|' joining in the request builders and GoSeSiLibera's [0] depend on that.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private DelegateCommand<Postazione> _selPostazioneCommand;

        private Postazione _postazioneDaRendereVisibile;

        /// <summary>
        /// Unlike ChipsCommand and SelectPostazioneCommand, these two create a new DelegateCommand
        /// on every property read instead of caching one.
        /// </summary>
        public DelegateCommand SeSiLiberaCommand => new DelegateCommand(GoSeSiLibera);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);



        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));
        public DelegateCommand<Postazione> SelectPostazioneCommand => _selPostazioneCommand ?? (_selPostazioneCommand = new DelegateCommand<Postazione>(SceltaPostazioneEffettuata));


        /// <summary>
        /// Created only when a countdown length is configured, so it stays null when TimerIsActive
        /// is false. For that reason every Stop call is guarded by TimerIsActive.
        /// </summary>
        public System.Diagnostics.Stopwatch _stopwatch;
        public Color _timerTextColor;
        public Color _coloreTestoTimer;

        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set { SetProperty(ref _timerIsActive, value); }
        }
        public System.Diagnostics.Stopwatch Stopwatch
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
        public int Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        /// <summary>
        /// True while the countdown is in its normal state. The tick sets it false in the last five
        /// seconds and true again on reset.
        /// </summary>
        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set { SetProperty(ref _isVisibleClockBlack, value); }
        }

        public bool SceltaPostazioneConFoto
        {
            get
            {
                return _sceltaPostazioneConFoto;
            }

            set
            {
                SetProperty(ref _sceltaPostazioneConFoto, value);
            }
        }
        public Postazione PostazioneDaRendereVisibile
        {
            get
            {
                return _postazioneDaRendereVisibile;
            }

            set
            {
                SetProperty(ref _postazioneDaRendereVisibile, value);
            }
        }
        public ObservableCollection<Postazione> PostazioniDaVisualizzare
        {
            get
            {
                return _postazioniDaVisualizzare;
            }

            set
            {
                SetProperty(ref _postazioniDaVisualizzare, value);
            }
        }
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
        public bool IsVisibleList
        {
            get
            {
                return _isVisibleList;
            }

            set
            {
                SetProperty(ref _isVisibleList, value);
            }
        }
        public bool IsVisibleSeSiLibera
        {
            get
            {
                return _isVisibleSeSiLibera;
            }

            set
            {
                SetProperty(ref _isVisibleSeSiLibera, value);
            }
        }
        /// <summary>
        /// ChiediFasceDisponibili always sets IsEmptyList and IsVisibleList to opposite values.
        /// </summary>
        public bool IsEmptyList
        {
            get
            {
                return _isEmptyList;
            }

            set
            {
                SetProperty(ref _isEmptyList, value);
            }
        }
        /// <summary>
        /// True while an HTTP attempt of either band lookup is running. It is cleared after each
        /// attempt, whether it succeeds or fails.
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return _iswaiting;
            }

            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }

        /// <summary>
        /// Null after the service returns its single no-slots sentinel entry.
        /// </summary>
        public ObservableCollection<FasciaConNPostazioni> ListaDisponibili
        {
            get
            {
                return _listaDisponibili;
            }

            set
            {
                SetProperty(ref _listaDisponibili, value);
            }
        }


        public PrenotaQuandoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Created here so InitializeAsync can Clear and Add without a null check on first use.
            PostazioniDaVisualizzare = new ObservableCollection<Postazione>();
        }

        /// <summary>
        /// Handles a tap on an entry: it dims the previous selection, highlights paramData and
        /// makes it the selection. Re-selecting the same entry, as the countdown does, first dims
        /// it and then highlights it again, so it ends up highlighted. Because this is async void,
        /// callers cannot await the band loading it starts.
        /// </summary>
        private async void SceltaPostazioneEffettuata(Postazione paramData)
        {
            if (PostazioneSelezionata != null)
            {
                PostazioneSelezionata.IsActive = false;
                PostazioneSelezionata.ColoreSfera = Color.Transparent;
                PostazioneSelezionata.ColoreDescrizione = Color.Black;
                PostazioneSelezionata.Opacity = 0.5f;

                paramData.IsActive = true;
                if (paramData.IsActive == true)
                {
                    // The resource is unboxed as a Xamarin.Forms Color, so any other stored type
                    // would throw InvalidCastException here.
                    paramData.ColoreDescrizione = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }
                PostazioneSelezionata = paramData;

            }
            else
            {

                paramData.IsActive = true;
                if (paramData.IsActive == true)
                {
                    paramData.ColoreDescrizione = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }


                PostazioneSelezionata = paramData;
            }

            // The placeholder that InitializeAsync appends last carries AppResources.AltraData.
            // Picking it opens the date popup instead of loading bands, with TornaA and VaiA both
            // set to this page's name.
            if (PostazioneSelezionata.DescrizioneGiorno == AppResources.AltraData)
            {
                var p = new NavigationParameters();
                p.Add("Prestazioni", ElencoPrestazioni);
                p.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                p.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                p.Add("step", ListaStepsDaVisualizzare);
                p.Add("TornaA", "PrenotaQuando");
                p.Add("VaiA", "PrenotaQuando");
                // Stopping here ends the Device timer on its next tick, because the tick callback
                // returns Stopwatch.IsRunning.
                if (TimerIsActive == true)
                {
                    Stopwatch.Stop();
                }
                // aggiungere Show è necessario perchè causa un bug in android
                Show("un attimo...");
                await Task.Delay(200);

                _navigationService.NavigateAsync("PopUpSceltaData", p);
            }
            else
            {
                // The free slots are loaded first, so ChiediFasceOccupate filters against the
                // ListaDisponibili of the selected day.
                await ChiediFasceDisponibili();
                await ChiediFasceOccupate();
            }
        }

        /// <summary>
        /// Opens the popup with the occupied bands plus one extra entry labelled
        /// AppResources.Tutte. That entry's ID_Disponibilita concatenates every band's IDs, so
        /// bands with [4,5] and [9] give Tutte [4,5,9]. _listaOccupate is null until
        /// ChiediFasceOccupate has run once.
        /// </summary>
        public void GoSeSiLibera()
        {
            if (TimerIsActive == true)
            {
                Stopwatch.Stop();
            }

            FasciaConNPostazioni NewFascia = new FasciaConNPostazioni();
            NewFascia.Descrizione = AppResources.Tutte;
            List<int> ElencoNewIDDisponibilita = new List<int>();
            foreach (FasciaConNPostazioni fc in _listaOccupate)
            {
                foreach (int i in fc.ID_Disponibilita)
                    ElencoNewIDDisponibilita.Add(i);
            }
            NewFascia.ID_Disponibilita = ElencoNewIDDisponibilita;
            _listaOccupate.Add(NewFascia);

            // Only the first service is passed here, not the full ElencoPrestazioni list.
            _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters
            {
                {"elenco", _listaOccupate},
                {"Prestazione", ElencoPrestazioni[0] },
                {"ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando}
            });

        }

        /// <summary>
        /// Clears this page's step marker and decrements App.NStepPrenotazione. It then navigates
        /// to Prenota, sending back the same elencoPP and SceltaPostazioneConFoto values that
        /// InitializeAsync received.
        /// </summary>
        public async void GoBack()
        {
            if (TimerIsActive == true)
            {
                Stopwatch.Stop();
            }
            // The index is the step that InitializeAsync highlighted on arrival, so it must lie
            // within ListaStepsDaVisualizzare.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.Black;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;
            var parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", elencoPP);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);

            Show("un attimo...");
            await Task.Delay(200);

            await _navigationService.NavigateAsync("Prenota",parameters);
        }
        /// <summary>
        /// Runs when a free band is picked. It sets App.NStepPrenotazione to the absolute value 1
        /// whatever it was before, writes the day as dd/MM into step 1 (day 9 of month 3 gives
        /// "09/03") and the band description into step 2. It leaves the index at 3 and then
        /// navigates to PrenotaConferma with the date and the band.
        /// </summary>
        public async void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotaQuando | Chips");

            #region Steps
            // STEP B: Orario - CORRETTO
            App.NStepPrenotazione = 1;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = PostazioneSelezionata.Giorno.ToString("dd/MM");
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            // STEP C: Conferma Prenotazione - CORRETTO
            App.NStepPrenotazione++;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            // The resource must first be unboxed as the Xamarin.Forms Color it is stored as before
            // it is converted. A direct cast from object to System.Drawing.Color would fail at
            // runtime.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            #endregion
            App.NStepPrenotazione++;
            var parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Data", PostazioneSelezionata.Giorno);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Fascia", paramData);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);

            Show("un attimo...");
            await Task.Delay(200);

            await _navigationService.NavigateAsync("PrenotaConferma", parameters);
        }
        /// <summary>
        /// Maps the free-band result to view state. A null result, an empty list or the single
        /// sentinel entry all show the empty message and hide the list; any other result is copied
        /// into ListaDisponibili. Only the sentinel case also sets ListaDisponibili to null.
        /// </summary>
        public async Task ChiediFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaQuando | ChiediFasceDisponibili");

            ListaDaVisualizzareCompleta = await LeggiFasceDisponibili();

            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    // The sentinel counts only when it is the sole entry and its description
                    // matches exactly.
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                    }
                }
                else
                {
                    IsEmptyList = true;
                    IsVisibleList = false;
                }
            }
            else
            {
                IsVisibleList = false;
                IsEmptyList = true;
            }
        }

        /// <summary>
        /// ExecuteAndCaptureAsync records a final failure instead of throwing it. Result is then
        /// the default value, so the caller receives null rather than an exception.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceDisponibili");

            // Retries only on transport errors and timeouts, up to 5 times, waiting 2^attempt
            // seconds: 2, 4, 8, 16, 32, so about 62 seconds of waiting before the caller gets
            // null. Other exception types are never retried.
            return (await Policy
                   .Handle<System.Net.WebException>()
                   .Or<System.Net.Http.HttpRequestException>()
                   .Or<System.TimeoutException>()
                   .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                   .ExecuteAndCaptureAsync(async () =>
                   {
                       // LeggiFasceDisponibili2 throws its failures, and network ones are retried.
                       return await LeggiFasceDisponibili2();
                   }
                   )).Result;
        }
        /// <summary>
        /// Performs a single attempt: it posts a JSON object made only of string fields and parses
        /// the reply. Any exception is stored first, IsWaiting is cleared, and only then is the
        /// exception rethrown. This way the busy flag drops between retries too.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceDisponibili2");

            IsWaiting = true;
            string risultato = "";
            Exception errore = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    //CREO LA FUNZIONE AZURE A CUI ACCEDERE PER CHIEDERE I SERVIZI       
                    string LinkFunzioneAzure = "https://booking-functions.example/api/ChiediFascieDisponibili";
                    // The function key is fetched again on every attempt, for this URL, and sent
                    // in the x-functions-key header.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(LinkFunzioneAzure));

                    //CARICO I DATI DA PASSARE ALLA FUNZIONE AZURE
                    var values = new Dictionary<string, string>
                        {
                            { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                        };
                    StringBuilder sb = new StringBuilder();
                    // Appends each service ID followed by '|', and the next line removes the
                    // trailing separator. IDs 3 and 7 give "3|7|" and then "3|7". With an empty
                    // list, Remove would get index -1 and throw.
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => sb.Append(s.ID + "|"));
                    sb.Remove(sb.Length - 1, 1);
                    values.Add("prestazioni", sb.ToString());
                    // The chosen date is sent as separate unpadded numbers: day 9 of month 3 gives
                    // giornoscelto "9" and mesescelto "3". The "attuale" fields below use the
                    // device's local clock.
                    values.Add("giornoscelto", PostazioneSelezionata.Giorno.Day.ToString());
                    values.Add("mesescelto", PostazioneSelezionata.Giorno.Month.ToString());
                    values.Add("annoscelto", PostazioneSelezionata.Giorno.Year.ToString());
                    values.Add("giornoattuale", DateTime.Now.Day.ToString());
                    values.Add("meseattuale", DateTime.Now.Month.ToString());
                    values.Add("annoattuale", DateTime.Now.Year.ToString());
                    values.Add("oreattuale", DateTime.Now.Hour.ToString());
                    values.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    // The station filter is sent only in this request. The occupied-band request
                    // leaves it out.
                    values.Add("id_postazione", PostazioneSelezionata.ID.ToString());


                    var sc = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    //RICEVO LA RISPOSTA DALLA FUNZIONE AZURE e informo se c'è stato un problema
                    var response = await client.PostAsync(string.Format(LinkFunzioneAzure), sc);
                    // A non-2xx status throws HttpRequestException, which is one of the exception
                    // types the wrapper retries.
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                errore = e;
            }
            IsWaiting = false;
            if (errore != null)
            {
                Analytics.TrackEvent("PrenotaQuando | ChiediFasceDisponibili | KO");
                throw errore;
            }
            else
            {
                // The service reports failure as a text body containing this phrase rather than
                // through the status code, so such a body maps to null just like a network error.
                // An error status already counts as a failure above.
                if (risultato.Contains("Ci sono stati dei problemi"))
                    return null;
                else
                    return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
            }
        }

        /// <summary>
        /// Keeps the occupied bands whose Descrizione is not among the free ones, or all of them
        /// when ListaDisponibili is null. For example, free "09:00","10:00" and occupied
        /// "09:00","11:00" leave only "11:00". On a null result, _listaOccupate stays empty.
        /// </summary>
        private async Task ChiediFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaQuando | ChiediFasceOccupate");

            ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareOccupate = await LeggiFasceOccupate();
            _listaOccupate = new ObservableCollection<FasciaConNPostazioni>();
            if (ListaDaVisualizzareOccupate != null)
            {
                if (ListaDisponibili != null)
                {
                    foreach (FasciaConNPostazioni item in ListaDaVisualizzareOccupate)
                    {
                        if (!ListaDisponibili.Any(cus => cus.Descrizione == item.Descrizione))
                        {
                            this._listaOccupate.Add(item);
                        }
                    }

                }
                else
                {
                    foreach (FasciaConNPostazioni item in ListaDaVisualizzareOccupate)
                    {
                        this._listaOccupate.Add(item);
                    }
                }


                // The "if one frees up" option is shown only when at least one occupied band
                // remains after filtering.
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
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceOccupate");

            return (await Policy
                   .Handle<System.Net.WebException>()
                   .Or<System.Net.Http.HttpRequestException>()
                   .Or<System.TimeoutException>()
                   .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                   .ExecuteAndCaptureAsync(async () =>
                   {
                       // LeggiFasceOccupate2 throws its failures, and network ones are retried;
                       // once the policy gives up the caller gets null.
                       return await LeggiFasceOccupate2();
                   }
                   )).Result;
        }
        /// <summary>
        /// Builds the same request as LeggiFasceDisponibili2 and posts it to the same URL. It omits
        /// id_postazione and adds an occupate field set to "X".
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceOccupate2");

            IsWaiting = true;
            string risultato = "";
            Exception errore = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    //CREO LA FUNZIONE AZURE A CUI ACCEDERE PER CHIEDERE I SERVIZI       
                    string LinkFunzioneAzure = "https://booking-functions.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(LinkFunzioneAzure));

                    //CARICO I DATI DA PASSARE ALLA FUNZIONE AZURE
                    var values = new Dictionary<string, string>
                        {
                            { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() }
                        };
                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => sb.Append(s.ID + "|"));
                    sb.Remove(sb.Length - 1, 1);
                    values.Add("prestazioni", sb.ToString());
                    values.Add("giornoscelto", PostazioneSelezionata.Giorno.Day.ToString());
                    values.Add("mesescelto", PostazioneSelezionata.Giorno.Month.ToString());
                    values.Add("annoscelto", PostazioneSelezionata.Giorno.Year.ToString());
                    values.Add("giornoattuale", DateTime.Now.Day.ToString());
                    values.Add("meseattuale", DateTime.Now.Month.ToString());
                    values.Add("annoattuale", DateTime.Now.Year.ToString());
                    values.Add("oreattuale", DateTime.Now.Hour.ToString());
                    values.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    values.Add("occupate", "X");


                    var sc = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    //RICEVO LA RISPOSTA DALLA FUNZIONE AZURE e informo se c'è stato un problema
                    var response = await client.PostAsync(string.Format(LinkFunzioneAzure), sc);
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                errore = e;
            }
            IsWaiting = false;
            if (errore != null)
            {
                Analytics.TrackEvent("PrenotaQuando | LeggiFasceOccupate2 | KO");
                throw errore;
            }
            else
            {
                // Unlike the free-slot request, a problem message in the body is not filtered
                // here, so a non-JSON success body makes DeserializeObject throw, and the caller gets null.
                return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
            }
        }
        /// <summary>
        /// Needs Stopwatch to be non-null, so it is called only when InitializeAsync has created
        /// one. The IsRunning check stops a second call from scheduling a second tick loop while
        /// the first one runs.
        /// </summary>
        private void StartTimer()
        {

            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");

                // Device.StartTimer calls this on the UI thread every 1000 ms. Returning true
                // keeps it scheduled; returning false ends it.
                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    // With _nSeconds at 60, the display shows 60, 59, 58 and so on. After 55.4
                    // elapsed seconds it shows 60 - 55 = 5.
                    Time = _nSeconds - (int)Stopwatch.Elapsed.TotalSeconds;
                    // Below 6 seconds left the countdown switches to its warning colours. The
                    // reset branch below overrides them on the same tick.
                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }

                    // Reaching or passing zero triggers a reset, so a tick landing past zero, for
                    // example a jump from 1 to -1, still resets the countdown.
                    if (Time <= 0)
                    {
                        TimerTextColor = Color.FromHex("#FFFFFF");
                        ColoreTestoTimer = Color.Black;
                        IsVisibleClockBlack = true;
                        // Restart sets the elapsed time to zero and keeps the stopwatch running,
                        // so counting starts again from _nSeconds. The current entry's bands are
                        // then reloaded.
                        Stopwatch.Restart();
                        SceltaPostazioneEffettuata(PostazioneSelezionata);
                        return true;
                    }

                    // After a navigation path calls Stop, this returns false and the Device timer
                    // stops.
                    return Stopwatch.IsRunning;
                });
            }
        }

        /// <summary>
        /// Received from the previous page and handed back unchanged by GoBack.
        /// </summary>
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        /// <summary>
        /// Prestazioni (non-empty) and ID_ClienteCheStaPrenotando are required; without either, the
        /// page navigates back and stops here. A Data parameter starts the day list at that date,
        /// otherwise it starts today. The step marker and countdown are set up last.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {

            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }
            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }
            #region Steps
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            #endregion
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // An empty list sends the user back and ends initialization here, because the later
                // slot requests rely on a non-empty one.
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

            if (parameters.ContainsKey("Data"))
            {
                if (PostazioniDaVisualizzare != null)
                    PostazioniDaVisualizzare.Clear();
                else PostazioniDaVisualizzare = new ObservableCollection<Postazione>();

                DateTime giornoRiferimento = (DateTime)parameters["Data"];
                // The loop stops after 7 days with availability or at the sixth day without.
                // nGiorniVuoti counts every empty day, not only consecutive ones, and setting
                // nGiorniInseriti to 99 forces the exit. Example: availability only on days 1, 2
                // and 4 means days 3, 5, 6, 7, 8 and 9 are empty, so the loop ends after day 9
                // with entries for three days.
                int nGiorniInseriti = 0;
                int i = -1;
                int nGiorniVuoti = 0;
                do
                {
                    i++;
                    // Makes one awaited availability check per calendar day, one day at a time.
                    if (await LeggiInformazioniMancanti.ContaDisponibilita(giornoRiferimento))
                    {

                        nGiorniInseriti++;
                        // Adds one entry per station in App.ElencoPostazioni, each copying that
                        // station's ID and Descrizione and carrying this day. An empty station
                        // list adds nothing for the day.
                        foreach (Postazione item in App.ElencoPostazioni)
                        {
                            Postazione postazione = new Postazione { Descrizione = item.Descrizione, ColoreDescrizione = Color.Black, ColoreSfera = Color.Transparent, Opacity = 0.5f, IsActive = false, ID = item.ID, Giorno = giornoRiferimento, IsVisibleGiorno = true };
                            PostazioniDaVisualizzare.Add(postazione);
                        }

                    }
                    else
                    {
                        nGiorniVuoti++;
                        if (nGiorniVuoti > 5)
                        {
                            nGiorniInseriti = 99;
                        }
                    }
                    giornoRiferimento = giornoRiferimento.AddDays(1);

                } while (nGiorniInseriti < 7);
                // The placeholder is always appended, so index 0 below always exists. When no day
                // qualifies, index 0 is the placeholder itself, and selecting it opens the date
                // popup.
                Postazione postazionePerAltraData = new Postazione { Descrizione = "", ColoreDescrizione = Color.Black, ColoreSfera = Color.Transparent, Opacity = 0.5f, IsActive = false, ID = 0, DescrizioneGiorno = AppResources.AltraData, IsVisibleGiorno = false };
                PostazioniDaVisualizzare.Add(postazionePerAltraData);

                // Not awaited, because the method is async void. Band loading therefore runs
                // alongside the rest of initialization, including the timer setup.
                SceltaPostazioneEffettuata(PostazioniDaVisualizzare[0]);
            }
            else
            {
                DateTime giornoRiferimento = DateTime.Today;
                List<string> _temp = new List<string>() { AppResources.Oggi, AppResources.Domani, AppResources.Dopodomani };

                // Same loop with the counters' roles swapped: here nGiorniVuoti counts days with
                // availability and nGiorniInseriti counts empty days. Exit happens at 7 available
                // days or at the sixth empty day.
                int nGiorniVuoti = 0;
                int i = -1;
                int nGiorniInseriti = 0;
                do
                {
                    i++;
                    if (await LeggiInformazioniMancanti.ContaDisponibilita(giornoRiferimento))
                    {
                        nGiorniVuoti++;
                        foreach (Postazione item in App.ElencoPostazioni)
                        {
                            Postazione postazione = new Postazione { Descrizione = item.Descrizione, ColoreDescrizione = Color.Black, ColoreSfera = Color.Transparent, Opacity = 0.5f, IsActive = false, ID = item.ID, Giorno = giornoRiferimento, IsVisibleGiorno = true };
                            // Labels come from the calendar offset i from today, not from the
                            // count of added days. If today is empty and tomorrow is available,
                            // tomorrow's entries get AppResources.Domani and no entry gets Oggi.
                            if (i < 3)
                                postazione.DescrizioneGiorno = _temp[i];
                            PostazioniDaVisualizzare.Add(postazione);
                        }
                    }
                    else
                    {
                        nGiorniInseriti++;
                        if (nGiorniInseriti > 5)
                        {
                            nGiorniVuoti = 99;
                        }
                    }
                    giornoRiferimento = giornoRiferimento.AddDays(1);

                } while (nGiorniVuoti < 7);
                Postazione postazionePerAltraData = new Postazione { Descrizione = "", ColoreDescrizione = Color.Black, ColoreSfera = Color.Transparent, Opacity = 0.5f, IsActive = false, ID = 0, DescrizioneGiorno = AppResources.AltraData, IsVisibleGiorno = false };
                PostazioniDaVisualizzare.Add(postazionePerAltraData);

                SceltaPostazioneEffettuata(PostazioniDaVisualizzare[0]);
            }

            // MODIFICO LO STEP CORRENTE IN quello presente
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];
            // App.NStepPrenotazione is the index the previous page left; GoBack clears the same
            // step.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            //TIMER
            _timerValue =  await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            // A value of 0 turns the countdown off and leaves Stopwatch null. Any other value is
            // the countdown length in seconds.
            if (_timerValue == 0)
            {
                TimerIsActive = false;
            }
            else
            {
                TimerIsActive = true;

                Stopwatch = new Stopwatch();

                _nSeconds = _timerValue;
                Time = _nSeconds;
                // The text stays transparent until StartTimer switches it to white when the
                // countdown actually starts.
                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
                IsVisibleClockBlack = true;
            }
            if (TimerIsActive == true)
            {
                StartTimer();
            }
            
            // Hides the loader that the previous page showed before navigating here.
            Hide();
        }

        public void Show(string title = "un attimo...")
        {
            // The platform loader is resolved through DependencyService on every call rather than
            // kept in a field.
            DependencyService.Get<ILoaderInterface>().Show("");
        }
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
