/*
 * Loads and shows the line items of one document picked from the document list. OnNavigatedTo
 * stores the document id and formats the date, then starts CreateList. CreateList asks
 * LeggiRigaDocumento for the rows, which runs LeggiRigaDocumento2 under a retry policy.
 * LeggiRigaDocumento2 posts the id as JSON to a functions endpoint and parses the reply. The
 * stored id is the state these calls share, so a load only targets the right document once
 * navigation has set it.
 */
using ObneLin.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Prism.Commands;
using Xamarin.Forms;
using ObneLin.Helpers;
using ObneLin.Resources;

namespace ObneLin.ViewModels
{
    public class DettaglioDocumentoViewModel : BindableBase, INavigatedAware
    {
        private Prism.Navigation.INavigationService _navigationService;
        private string _cliente;
        /// <summary>
        /// Sent as the "id" value of every request; only OnNavigatedTo assigns it.
        /// </summary>
        private string id_documentotestata;
        private bool _listaVuota;
        private bool _isWaiting;
        private string _data;
        private ObservableCollection<RigaDocumento> _listadavisualizzare;

        /// <summary>
        /// Both command properties build a new DelegateCommand on each read, each wrapping the same
        /// method.
        /// </summary>
        public Prism.Commands.DelegateCommand BackCommand => new Prism.Commands.DelegateCommand(GoBack);
        public Prism.Commands.DelegateCommand RefreshCommand => new Prism.Commands.DelegateCommand(Refresh);

        public bool ListaVuota
        {
            get
            {
                return _listaVuota;
            }
            set { SetProperty(ref _listaVuota, value); }
        }
        public ObservableCollection<RigaDocumento> ListaDaVisualizzare { get { return _listadavisualizzare; } set { SetProperty(ref _listadavisualizzare, value); } }
        /// <summary>
        /// Holds the latest download. When it has rows, the visible list is set to this same
        /// instance. When it is null or empty, the visible list keeps its earlier rows and only
        /// ListaVuota changes.
        /// </summary>
        ObservableCollection<RigaDocumento> ListaDaVisualizzareCompleta = new ObservableCollection<RigaDocumento>();
        public bool IsWaiting { get { return _isWaiting; } set { SetProperty(ref _isWaiting, value); } }
        public string Cliente { get { return _cliente; } set { SetProperty(ref _cliente, value); } }
        public string Data { get { return _data; } set { SetProperty(ref _data, value); } }
        public DettaglioDocumentoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private void Refresh()
        {
            Analytics.TrackEvent("DettaglioDocumento | Refresh");
            // CreateList is started without being awaited, so the command returns at once while
            // the load carries on.
            CreateList();
        }

        /// <summary>
        /// Three outcomes. Rows (say 3 items) replace the shown list and set ListaVuota false. Zero
        /// rows set ListaVuota true, and so does null, which comes from a failed policy or an empty
        /// body.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("GestioneDocumenti | CreateList");
            ListaDaVisualizzareCompleta = await LeggiRigaDocumento();
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    ListaDaVisualizzare = ListaDaVisualizzareCompleta;
                    ListaVuota = false;

                } else
                {
                    ListaVuota = true;
                }
            } else
            {
                ListaVuota = true;
            }
        }
        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            id_documentotestata = parameters["id_documentotestata"].ToString();
            // The unboxing cast needs a DateTime stored under "data"; a value of any other type
            // throws InvalidCastException.
            DateTime dt = (DateTime)parameters["data"];
            Data = dt.ToShortDateString();
            // Not awaited, so this async void handler returns before the rows arrive.
            CreateList();
        }

        private async Task<ObservableCollection<RigaDocumento>> LeggiRigaDocumento()
        {
            Analytics.TrackEvent("DettaglioDocumento | LeggiRigaDocumento");

            // Up to 5 retries waiting 2^n seconds: 2, 4, 8, 16 and 32 s, 62 s in all before the
            // alert below.
            var retryPolicy = Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            // The inner method throws its failures, and the policy retries the listed types.
            var res = await retryPolicy.ExecuteAndCaptureAsync(async () => await LeggiRigaDocumento2());
            // Cleared before the alert, so the busy indicator is gone while the message is on
            // screen, and only once the policy is done: the page's RefreshView reloads the rows
            // each time IsWaiting turns true.
            IsWaiting = false;
            // Failure covers two cases: a listed exception still thrown on the sixth attempt (the
            // first plus five retries), or any unlisted exception, which is captured without a
            // retry. In both cases Result is null.
            if (res.Outcome == OutcomeType.Failure)
                await Application.Current.MainPage.DisplayAlert(AppResources.Documenti, AppResources.ElencoPosizioniMsg, AppResources.AlertOK);

            return res.Result;

        }
        private async Task<ObservableCollection<RigaDocumento>> LeggiRigaDocumento2()
        {
            Analytics.TrackEvent("DettaglioDocumento | LeggiRigaDocumento2");

            // Set on every attempt, so the flag stays true through the waits between retries.
            IsWaiting = true;

            var error = default(Exception);
            var risultato = "";
            try
            {
                // A new HttpClient is made for each attempt and disposed when the block ends, and
                // the key header is fetched again each time.
                using (var client = new HttpClient())
                {
                    var url = "https://functions.example/api/LeggiRigheDocumento";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var dic = new Dictionary<string, string>();
                    dic.Add("id", id_documentotestata);

                    var content = new StringContent(JsonConvert.SerializeObject(dic), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(string.Format(url), content);
                    // A non-success status throws HttpRequestException, which is a listed type, so
                    // server errors are retried like network failures.
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure is kept here, logged below and rethrown with its own type, so the
                // policy's type filter still decides between retrying and giving up.
                error = ex;
            }
            if (error != null)
            {
                Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti2 | KO");
                throw error;
            }
            // The reply body is parsed only after a success status; an empty body gives null, which
            // CreateList treats as an empty list.
            return JsonConvert.DeserializeObject<ObservableCollection<RigaDocumento>>(risultato);
        }
    }
}
