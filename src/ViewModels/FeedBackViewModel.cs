/*
 * Collects a feedback text of one of three kinds, chosen by segment "0", "1" or "2", and posts it
 * as JSON to a remote function, retrying on network errors. SegmentChanged sets the label and the
 * kind, and Initialize stores the "mittente" value passed in. GoAction starts the send, which goes
 * through Invia, the retry policy in ScriviDati and the HTTP call in ScriviDati2. IsWaiting is
 * raised for each HTTP attempt and lowered after it, and a reply containing "OK" closes the page.
 */
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class FeedBackViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ActionCommand => new DelegateCommand(GoAction);
        public DelegateCommand SegmentChangedCommand => new DelegateCommand(SegmentChanged);
        
        private string _selectedSegment;
        public string SelectedSegment
        {
            get 
            { 
                return _selectedSegment; 
            }
            set 
            { 
                SetProperty(ref _selectedSegment, value); 
            }            
        }
        private string _descrizioneEtichetta;
        public string DescrizioneEtichetta
        {
            get
            {
                return _descrizioneEtichetta;
            }
            set
            {
                SetProperty(ref _descrizioneEtichetta, value);
            }
        }
        private string _testo;
        public string Testo
        {
            get
            {
                return _testo;
            }
            set
            {
                SetProperty(ref _testo, value);
            }
        }
        /// <summary>
        /// _tipo is the chosen kind: it goes at the front of the "suggerimento" text and into the
        /// alert titles. _mittente comes from the "mittente" parameter and is sent under the "tipo"
        /// key.
        /// </summary>
        string _tipo;
        string _mittente;
        private bool _iswaiting;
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

        public FeedBackViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Segment "0" maps to "Suggerimento" in SegmentChanged, which also sets _tipo for the
            // segment shown selected at the start.
            SelectedSegment = "0";
            Testo = "";
            DescrizioneEtichetta = "";
            SegmentChanged();
        }

        /// <summary>
        /// Also called after a successful send, so that a send which works leaves the page.
        /// </summary>
        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
        public void GoAction()
        {            
            Analytics.TrackEvent("Feedback | GoAction");
            try
            {
                // An empty or null text sends nothing. Any exception from the send is caught and
                // dropped here.
                if (!string.IsNullOrEmpty(Testo))
                {
                    Invia().Await();
                }
            }
            catch (Exception)
            {
                
            }
        }
        async Task Invia()
        {
            if (Testo.Length > 0)
            {
                Analytics.TrackEvent("Feedback | Invia");
                string linearisposta = await ScriviDati();
                // A reply that contains "OK" anywhere counts as success. After the retries give
                // up, ScriviDati returns "", so the failure alert here follows the one ScriviDati
                // has already shown.
                if (linearisposta.Contains("OK"))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.AlertTestoInviato, AppResources.AlertOK);
                    GoBack();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.AlertInvioTestoFallito, AppResources.AlertOK);
                }
            }
        }

        private async Task<string> ScriviDati()
        {
            Analytics.TrackEvent("Feedback | ScriviDati");
            // Retries up to 5 times after the first try on WebException, HttpRequestException or
            // TimeoutException, waiting 2^n seconds before retry n: 2, 4, 8, 16 and 32 seconds,
            // which is 62 seconds over six attempts. Exceptions of other types are not retried.
            var res = await Policy
                .Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(retryCount: 5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await ScriviDati2();
                });
            if (res.Outcome == OutcomeType.Failure)
                await Application.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.InvioNonRiuscito, AppResources.AlertOK);
            // On failure Result holds no string, so "" is returned and callers can call Contains
            // on it.
            return res.Result ?? "";
        }
        /// <summary>
        /// A failure is thrown to the retry policy above, which shows an alert and returns "" once
        /// it gives up.
        /// </summary>
        private async Task<string> ScriviDati2()
        {
            Analytics.TrackEvent("Feedback | ScriviDati2");
            // Set on every attempt and cleared below before any rethrow, so the busy indicator
            // goes off between retries.
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                // Each attempt builds a new client and fetches the key for the url again through
                // LeggiInformazioniMancanti.RecuperaKey.
                using (var client = new HttpClient())
                {
                    string url = "https://functions.example/api/InviaSuggerimento";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    Dictionary<string, string> inviostringa = new Dictionary<string, string>();
                    // The kind, the text, the app version with the build in brackets and the
                    // runtime platform are joined with "|" into a single field.
                    inviostringa.Add("suggerimento", _tipo + "|"+ Testo+"|"+"ver " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")" +"|" +Device.RuntimePlatform);
                    inviostringa.Add("tipo", _mittente);
                    inviostringa.Add("nomeapp", "BarberShop");
                    // The three ids are taken from static App values at send time and sent as
                    // strings.
                    inviostringa.Add("id_cliente", App.ID_Cliente.ToString());
                    inviostringa.Add("id_clienteneutro", App.ID_ClienteNeutro.ToString());
                    inviostringa.Add("id_barbiere", App.ID_Barbiere.ToString());
                    {
                        var contentstring = new StringContent(JsonConvert.SerializeObject(inviostringa), Encoding.UTF8, "application/json");
                        // With no format arguments string.Format returns the url unchanged.
                        string urlfinale = string.Format(url);
                        var response = await client.PostAsync(urlfinale, contentstring);

                        // The body is read whatever the status code, so an error status also
                        // reaches the "OK" check in Invia.
                        string r = await response.Content.ReadAsStringAsync();
                        risultato = r;
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is held here so that IsWaiting can be cleared before it is
                // rethrown to the retry policy.
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("Feedback | Invia | KO");
                throw error;
            }
            return risultato;
        }
        public void SegmentChanged()
        {
            Analytics.TrackEvent("Feedback | SegmentChanged");
            // Any other segment value leaves the label and the kind as they were.
            switch (SelectedSegment)
            {
                case "0":
                    DescrizioneEtichetta = AppResources.ScriviIlTuoSuggerimento ;
                    _tipo = "Suggerimento";
                    break;
                case "1":
                    DescrizioneEtichetta = AppResources.SegnalaciUnProblema;
                    _tipo = "Problema";
                    break;
                case "2":
                    DescrizioneEtichetta = AppResources.InviaciUnaDomanda;
                    _tipo = "Domanda";
                    break;
            }
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }
        public void Initialize(INavigationParameters parameters)
        {
            { 
                // Without "mittente" the sender stays null, and it is then serialised as a JSON
                // null under "tipo".
                if (parameters.ContainsKey("mittente"))
                {
                    _mittente = (string)parameters["mittente"];
                }
            }
            IsWaiting = false;
        }
    }
}
