/*
 * Lists the current client's documents from the past year and leads from them to a document's
 * detail or to a new order. Initialize starts CreateList, which fills ListaDaVisualizzare from
 * LeggiDocumenti. That method runs LeggiDocumenti2 under a retry policy, and LeggiDocumenti2 posts
 * the client id, a fixed document type and a date range to a functions endpoint. Selecting a row
 * hands its id and date to DettaglioDocumento. DoAdd opens the product list only when the barber's
 * e-commerce check returns true, and Refresh drops a cache entry before reloading.
 */
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using ObneLin.Views;
using MonkeyCache.FileStore;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace ObneLin.ViewModels
{
    public class GestioneDocumentiViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;
        private bool _iswaiting;
        private bool _listaVuota;
        private ObservableCollection<DocumentoPerElenco> _listadavisualizzare;

        public Prism.Commands.DelegateCommand BackCommand => new Prism.Commands.DelegateCommand(GoBack);
        public Prism.Commands.DelegateCommand RefreshCommand => new Prism.Commands.DelegateCommand(Refresh);
        public Prism.Commands.DelegateCommand AddCommand => new Prism.Commands.DelegateCommand(DoAdd);

        private DelegateCommand<DocumentoPerElenco> _selItemCommand;
        /// <summary>
        /// Created once and then reused, unlike the other commands, which are rebuilt on every
        /// read.
        /// </summary>
        public DelegateCommand<DocumentoPerElenco> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<DocumentoPerElenco>(SceltaEffettuata));

        public bool ListaVuota
        {
            get
            {
                return _listaVuota;
            }
            set { SetProperty(ref _listaVuota, value); }
        }
        public bool IsWaiting { get { return _iswaiting; } set { SetProperty(ref _iswaiting, value); } }
        public ObservableCollection<DocumentoPerElenco> ListaDaVisualizzare { get { return _listadavisualizzare; } set { SetProperty(ref _listadavisualizzare, value); } }

        public GestioneDocumentiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            // iOS navigates relatively, while elsewhere the leading slash resets the navigation
            // stack to MainPage; animation is off in both.
            if (Device.RuntimePlatform == $"iOS")
            {
                _navigationService.NavigateAsync("MainPage", null, null, false);
            }
            else
            {
                _navigationService.NavigateAsync("/MainPage", null, null, false);
            }
        }

        private void Refresh()
        {
            Analytics.TrackEvent("GestioneDocumenti | Refresh");
            // The key is the prefix and the client id joined by a bar, e.g. "ListaDocumenti|42"
            // for client 42. Only that client's entry is emptied, and the reload below goes to the
            // server.
            var date = "ListaDocumenti" + "|" + App.ID_Cliente.ToString();
            MonkeyCache.FileStore.Barrel.Current.Empty(key: date);
            CreateList();
        }

        public async void DoAdd()
        {
            Analytics.TrackEvent("GestioneDocumenti | DoAdd");

            // The awaited flag gates navigation. True opens ListinoArticoli with the barber, the
            // client and DaMenu set; false shows the e-commerce alert.
            var c = await LeggiInformazioniMancanti.LeggiEcommerceBarbiere(App.ID_Barbiere);

            if (c)
            {
                NavigationParameters nP = new NavigationParameters();
                nP.Add("id_barbiere", App.ID_Barbiere);
                nP.Add("nomebarbiere", Settings.NomeBarbiere);
                nP.Add("id_cliente", App.ID_Cliente);
                nP.Add("DaMenu", true);
                var navigationParameters = nP;
                _navigationService.NavigateAsync("ListinoArticoli", navigationParameters).Await();
            } else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.ECommerce, AppResources.ECommerceMsg, AppResources.AlertOK);
            }

        }


        private void SceltaEffettuata(DocumentoPerElenco paramData)
        {

            NavigationParameters nP = new NavigationParameters();
            // These keys are the ones DettaglioDocumentoViewModel.OnNavigatedTo reads, and it
            // casts "data" to DateTime, so both sides must change together.
            nP.Add("id_documentotestata", paramData.ID);
            nP.Add("data", paramData.Data);
            var navigationParameters = nP;
            _navigationService.NavigateAsync("DettaglioDocumento", navigationParameters);

        }



        /// <summary>
        /// The result goes straight into the bound list, so a failed load leaves it null rather
        /// than keeping old rows. Both null and zero items set ListaVuota true.
        /// </summary>
        public async System.Threading.Tasks.Task CreateList()
        {
            Analytics.TrackEvent("GestioneDocumenti | CreateList");
            ListaDaVisualizzare = await LeggiDocumenti();
            if (ListaDaVisualizzare != null)
            {
                if (ListaDaVisualizzare.Count > 0)
                {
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

        private async System.Threading.Tasks.Task<ObservableCollection<DocumentoPerElenco>> LeggiDocumenti()
        {
            Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti");

            // Waits are Math.Pow(2, n) seconds for retries n = 1 to 5. A sixth failed attempt, or
            // any exception type not listed, ends in Failure with a null Result.
            var retryPolicy = Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            var res = await retryPolicy.ExecuteAndCaptureAsync(async () => await LeggiDocumenti2());
            // Cleared once the policy is done, not between attempts: the page's RefreshView
            // reloads the list each time IsWaiting turns true.
            IsWaiting = false;
            // The alert is awaited, so CreateList only receives the null result after the user
            // dismisses it.
            if (res.Outcome == OutcomeType.Failure)
                await Application.Current.MainPage.DisplayAlert(AppResources.Documenti, AppResources.ElencoPosizioniMsg, AppResources.AlertOK);

            return res.Result;
        }

        private async System.Threading.Tasks.Task<ObservableCollection<DocumentoPerElenco>> LeggiDocumenti2()
        {
            Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti2");

            // Set at the start of each attempt and left on through the retry waits.
            IsWaiting = true;

            var error = default(Exception);
            var risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functions.example/api/ListaDocumenti";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var dic = new Dictionary<string, string>();
                    dic.Add("id_cliente", App.ID_Cliente.ToString());
                    dic.Add("id_tipodocumento", "28");
                    // The range starts one year before today and ends tomorrow, each split into
                    // day, month and year. On 29 February, AddYears(-1) falls back to the 28th; on
                    // 31 December, the end becomes day 1, month 1 of the next year.
                    dic.Add("iniziogiorno", DateTime.Now.AddYears(-1).Day.ToString());
                    dic.Add("iniziomese", DateTime.Now.AddYears(-1).Month.ToString());
                    dic.Add("inizioanno", DateTime.Now.AddYears(-1).Year.ToString());
                    dic.Add("finegiorno", DateTime.Now.AddDays(1).Day.ToString());
                    dic.Add("finemese", DateTime.Now.AddDays(1).Month.ToString());
                    dic.Add("fineanno", DateTime.Now.AddDays(1).Year.ToString());

                    var content = new StringContent(JsonConvert.SerializeObject(dic), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(string.Format(url), content);
                    // A non-success status throws HttpRequestException, which the policy retries.
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // Every exception is kept, logged and rethrown with its type, so the policy's
                // filter decides whether to retry.
                error = ex;
            }
            if (error != null)
            {
                Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti2 | KO");
                throw error;
            }
            // The body is parsed only after a success status; an empty body gives null.
            return JsonConvert.DeserializeObject<ObservableCollection<DocumentoPerElenco>>(risultato);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Not awaited, so the next line runs while the load may still be going; LeggiDocumenti
            // clears IsWaiting again when the policy finishes.
            CreateList();
            IsWaiting = false;
        }
    }
}
