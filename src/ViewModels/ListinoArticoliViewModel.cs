/*
 * Runs an article price-list page for one barber. It loads that barber's e-commerce catalogue over
 * HTTP under a retry policy and keeps the whole result. From it, it builds the displayed list by
 * search text, sort key and direction, and an on-sale-only toggle. A reload always goes
 * CreateList, then LeggiArticoli, then LeggiArticoli2, then FiltraEOrdina; FiltraEOrdina reads
 * only ListaDaVisualizzareCompleta, so it shows whatever the last load stored. Navigation
 * parameters pick the mode: an entry from the menu or first page resets state and reloads. A
 * return carrying an added article appends a row to the app-wide cart list and updates the row
 * badge.
 */
using Acr.UserDialogs;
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
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Prism view model bound to the price-list page. INavigatedAware delivers the navigation
    /// parameters, and ILoaderInterface is met by forwarding Show and Hide to the platform loader
    /// found through DependencyService.
    /// </summary>
    public class ListinoArticoliViewModel : BindableBase, INavigatedAware, ILoaderInterface
    {
        /// <summary>
        /// A new command object is built on every read of this property, as with FilterCommand,
        /// OnSaleCommand, BackCommand and RefreshCommand; only FiltroCommand and SelectItemCommand
        /// cache theirs in a field.
        /// </summary>
        public DelegateCommand CarrelloCommand
        {
            get
            {
                return new DelegateCommand(GoCarrello);
            }
        }

        public DelegateCommand FilterCommand
        {
            get
            {
                return new DelegateCommand(DoFilter);
            }
        }

        public DelegateCommand OnSaleCommand
        {
            get
            {
                return new DelegateCommand(DoOnSale);
            }
        }

        private DelegateCommand<string> _testofiltro;
        /// <summary>
        /// The command's string argument reaches FiltraEOrdina, which ignores it; the search text
        /// comes from TestoRicerca.
        /// </summary>
        public DelegateCommand<string> FiltroCommand
        {
            get { return _testofiltro ?? (_testofiltro = new DelegateCommand<string>(FiltraEOrdina)); }
        }

        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(GoBack);
            }
        }

        public DelegateCommand RefreshCommand
        {
            get
            {
                return new DelegateCommand(GoRefresh);
            }
        }

        private INavigationService _navigationService;

        private IPageDialogService _dialogService;

        private string _ordinamentoSelected;

        private string _nomebarbiere;

        private string _testoricerca;

        /// <summary>
        /// Sort key. "Descrizione" and "Prezzo" choose the ordering field, and an empty string
        /// keeps catalogue order. Any other value matches no case, so ListaDaVisualizzare keeps its
        /// previous contents.
        /// </summary>
        private string _sort;

        /// <summary>
        /// Records which page opened the list; OnNavigatedTo sets it to "FirstPage" or "MainPage".
        /// </summary>
        private string _tornaA;

        private bool _isVisibleSearchBarForiOS;

        private bool _activeECommerceDaMainPage;

        private bool _isRefreshing;

        private bool _iswaiting;

        private bool _isVisibleOrdinamento;

        private bool OnNavigatedToActive;

        /// <summary>
        /// True shows the full catalogue, false shows only items with InOfferta set; DoOnSale flips
        /// it.
        /// </summary>
        private bool _onSaleIsVisible;

        /// <summary>
        /// Direction used with _sort: true orders low to high or A to Z, false reverses it.
        /// </summary>
        private bool _sortOrderAscending;

        private bool _isEmptyList;

        private bool _isVisibleEcommerce;

        private bool _isVisibleNRighe;

        /// <summary>
        /// True when the page was opened from the first page; selecting an article then shows an
        /// alert instead of opening its details, and the cart button is hidden.
        /// </summary>
        private bool _noSelezione;

        private bool _isVisibleCarrello;

        private int _id_barbiere;

        private int _id_cliente;

        /// <summary>
        /// Counts cart rows, not total quantity: two adds of the same article give 2.
        /// </summary>
        private int _nRigheCarrello;

        /// <summary>
        /// Filtered and sorted view bound to the page. FiltraEOrdina replaces it with a new
        /// collection each time instead of editing it, so the setter raises the change. It holds
        /// the same Articolo instances as the full list.
        /// </summary>
        private ObservableCollection<Articolo> _listadavisualizzare;

        /// <summary>
        /// Full result of the last load and the source for every filter and for the cart lookup in
        /// OnNavigatedTo. It starts empty, so a cart lookup before the first load finds nothing.
        /// </summary>
        private ObservableCollection<Articolo> ListaDaVisualizzareCompleta = new ObservableCollection<Articolo>() { };

        private DelegateCommand<Articolo> _selItemCommand;

        public DelegateCommand<Articolo> SelectItemCommand
        {
            get { return _selItemCommand ?? (_selItemCommand = new DelegateCommand<Articolo>(SceltaEffettuata)); }
        }

        /// <summary>
        /// Set once in the constructor: true only when Xamarin.Essentials reports iOS.
        /// </summary>
        public bool IsVisibleSearchBarForiOS
        {
            get { return _isVisibleSearchBarForiOS; }
            set { SetProperty(ref _isVisibleSearchBarForiOS, value); }
        }

        public bool IsVisibleCarrello
        {
            get { return _isVisibleCarrello; }
            set { SetProperty(ref _isVisibleCarrello, value); }
        }

        public bool NoSelezione
        {
            get { return _noSelezione; }
            set { SetProperty(ref _noSelezione, value); }
        }



        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public bool IsVisibleNRighe
        {
            get { return _isVisibleNRighe; }
            set { SetProperty(ref _isVisibleNRighe, value); }
        }

        public int NRigheCarrello
        {
            get { return _nRigheCarrello; }
            set { SetProperty(ref _nRigheCarrello, value); }
        }

        /// <summary>
        /// Recomputed at the end of every FiltraEOrdina, so it describes the filtered list, not the
        /// catalogue: a search with no match sets it even when articles are loaded.
        /// </summary>
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }

        public bool OnSaleIsVisible
        {
            get { return _onSaleIsVisible; }
            set { SetProperty(ref _onSaleIsVisible, value); }
        }

        public string TestoRicerca
        {
            get { return _testoricerca; }
            set { SetProperty(ref _testoricerca, value); }
        }

        public bool IsVisibleOrdinamento
        {
            get { return _isVisibleOrdinamento; }
            set { SetProperty(ref _isVisibleOrdinamento, value); }
        }

        public string OrdinamentoSelected
        {
            get { return _ordinamentoSelected; }
            set { SetProperty(ref _ordinamentoSelected, value); }
        }

        public string NomeBarbiere
        {
            get { return _nomebarbiere; }
            set { SetProperty(ref _nomebarbiere, value); }
        }

        /// <summary>
        /// True while FiltraEOrdina runs and during each fetch attempt; LeggiArticoli clears it
        /// once the retry policy ends.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        public ObservableCollection<Articolo> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        /// <summary>
        /// Defaults are a sort by Descrizione ascending with all products shown.
        /// ListaDaVisualizzare stays null until the first FiltraEOrdina, which runs after
        /// navigation brings in DaMenu or DaFirstPage.
        /// </summary>
        public ListinoArticoliViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            if (DeviceInfo.Platform.ToString().Equals("iOS"))
            {
                IsVisibleSearchBarForiOS = true;
            }
            else
            {
                IsVisibleSearchBarForiOS = false;
            }
            _dialogService = dialogService;

            OrdinamentoSelected = "0";
            _sortOrderAscending = true;
            _sort = "Descrizione";

           OnSaleIsVisible = true;


        }

        /// <summary>
        /// async void, so nothing awaits it; any exception inside ends in the catch alert. An empty
        /// app-wide cart shows an alert and the page stays put.
        /// </summary>
        public async void GoCarrello()
        {
            Analytics.TrackEvent("ListinoArticoli | GoCarrello ");

            try
            {
                if (App.ListaRigheCarrello.Count == 0)
                {
                    await _dialogService.DisplayAlertAsync(AppResources.ECommerce, AppResources.CarrelloVuoto, AppResources.AlertOK);
                    return;
                }


                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("id_barbiere", _id_barbiere);
                parameters.Add("id_cliente", _id_cliente);                
                parameters.Add("nomebarbiere", NomeBarbiere);

                // Zeroes the app-wide last-added article and quantity before leaving, as
                // SceltaEffettuata also does.
                App.ID_ArticoloAggiunto = 0;
                App.QuantitaAggiunta = 0;

                // The loader is shown and given 200 ms before navigation starts; this method does
                // not hide it.
                Show("un attimo...");
                await Task.Delay(200);
                await _navigationService.NavigateAsync("Carrello", parameters);
                return;
            }
            catch
            {
                await _dialogService.DisplayAlertAsync("Catch Block", "Something went wrong.", "OK");
            }
        }
        
        public void DoFilter()
        {
            Analytics.TrackEvent("ListinoArticoli | DoFilter ");
            FiltraEOrdina("");
        }

        /// <summary>
        /// Flips the on-sale mode, then shows a toast naming the mode now in effect: the on-sale
        /// text when the flag turns false, the all-products text when it turns true. It then
        /// re-filters the loaded catalogue without a new fetch.
        /// </summary>
        public void DoOnSale()
        {
            Analytics.TrackEvent("ListinoArticoli | OnSale ");
            OnSaleIsVisible = !OnSaleIsVisible;
            if (OnSaleIsVisible == false)
            {
                Toast(AppResources.ProdottiInOfferta);
            }
            else
            {
                Toast(AppResources.TuttiIProdotti);
            }
            FiltraEOrdina("");
        }

        /// <summary>
        /// Shows a one-second toast with black text on the background from the application resource
        /// "ColoreVM". That value is converted from a Forms Color to System.Drawing.Color, and a
        /// missing key makes the resource lookup throw.
        /// </summary>
        private static void Toast(string Testo)
        {
            var toastconfig = new ToastConfig(Testo);
            toastconfig.SetDuration(1000);
            toastconfig.MessageTextColor = System.Drawing.Color.Black;
            toastconfig.SetBackgroundColor((System.Drawing.Color)(Color)Application.Current.Resources["ColoreVM"]);
            UserDialogs.Instance.Toast(toastconfig);
        }

        /// <summary>
        /// CreateList is not awaited, so this returns at once and the list updates when the load
        /// finishes.
        /// </summary>
        public async void GoRefresh()
        {
            Analytics.TrackEvent("ListinoArticoli | Refresh");
            CreateList();
        }

        /// <summary>
        /// On iOS, relative navigation pushes MainPage. Elsewhere the leading slash makes Prism
        /// navigate absolutely, so MainPage replaces the navigation stack. Neither call is awaited.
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
        /// In normal mode, opens the detail page with the chosen article and both lists. In
        /// browse-only mode (NoSelezione) it shows an alert instead.
        /// </summary>
        private void SceltaEffettuata(Articolo paramData)
        {
            Analytics.TrackEvent("ListinoArticoli | SceltaEffettuata");
            if (!NoSelezione)
            {

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("Scheda", paramData);
                // Both collections are passed by reference, so the detail page receives the same
                // instances this view model keeps.
                parameters.Add("ListaDaVisualizzare", ListaDaVisualizzare);
                parameters.Add("ListaDaVisualizzareCompleta", ListaDaVisualizzareCompleta);

                App.ID_ArticoloAggiunto = 0;
                App.QuantitaAggiunta = 0;

                _navigationService.NavigateAsync("DettaglioArticolo", parameters);
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Registra, AppResources.OrdineMsg, AppResources.AlertOK);
            }
        }

        public async Task CreateList()
        {
            Analytics.TrackEvent("ListinoArticoli | CreateList");
            // LeggiArticoli yields null when the retry policy fails, and also when the body
            // deserializes to null. The empty fallback keeps FiltraEOrdina from running on a null
            // source.
            ListaDaVisualizzareCompleta = await LeggiArticoli() ?? new ObservableCollection<Articolo>();

            // FiltraEOrdina also runs with an empty catalogue, so ListaDaVisualizzare and
            // IsEmptyList always match the result of this refresh.
            if (ListaDaVisualizzareCompleta != null)// ci sono record da selezionare
            {                
                FiltraEOrdina("");
            }

        }


        /// <summary>
        /// Rebuilds ListaDaVisualizzare from ListaDaVisualizzareCompleta in three steps: a
        /// description search, an ordering, then the on-sale filter. It then sets the
        /// activity-indicator flag on each shown item and updates IsEmptyList. Example: with
        /// Shampoo at 12.50 and Balsamo at 8.00, no search, _sort "Prezzo" and descending, the
        /// result is Shampoo then Balsamo. With the search "sha" only Shampoo remains.
        /// </summary>
        private void FiltraEOrdina(string paramData)
        {
            Analytics.TrackEvent("GestioneClienti | FiltraEOrdina ");
            IsWaiting = true;
            // The search is a case-insensitive substring match on Descrizione. The ascending
            // Descrizione case uses culture-aware IndexOf; the other three use ToLower and
            // Contains. Every article needs a non-null Descrizione while search text is set.
            if (!string.IsNullOrEmpty(TestoRicerca))
            {
                if (_sort == "")
                {
                    ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => (item.Descrizione.IndexOf(TestoRicerca, StringComparison.CurrentCultureIgnoreCase) >= 0)));
                    foreach (Articolo temp in ListaDaVisualizzare)
                    {
                        // An empty Immagine hides the item's activity indicator, and any other
                        // value, null included, shows it. Every rebuild below repeats this rule.
                        // The items are the shared catalogue instances, so the flag also changes
                        // in ListaDaVisualizzareCompleta.
                        if (temp.Immagine == "")
                        {
                            temp.IsVisibleActivityIndicator = false;
                        }
                        else
                        {
                            temp.IsVisibleActivityIndicator = true;
                        }
                    }
                }
                else
                {
                    if (_sortOrderAscending)
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => (item.Descrizione.IndexOf(TestoRicerca, StringComparison.CurrentCultureIgnoreCase) >= 0)).OrderBy(item => item.Descrizione));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                            case "Prezzo":
                                // Price ordering always uses PrezzoVendita, even for on-sale items
                                // whose cart price is PrezzoVenditaInOfferta.
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())).OrderBy(item => item.PrezzoVendita));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())).OrderByDescending(item => item.Descrizione));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                            case "Prezzo":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())).OrderByDescending(item => item.PrezzoVendita));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                        }
                    }
                }

                
            }
            else
            {
                // With no search text, every loaded article takes part and only the ordering
                // applies.
                if (_sort == "")
                {
                    ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta);
                    foreach (Articolo temp in ListaDaVisualizzare)
                    {
                        if (temp.Immagine == "")
                        {
                            temp.IsVisibleActivityIndicator = false;
                        }
                        else
                        {
                            temp.IsVisibleActivityIndicator = true;
                        }
                    }
                }
                else
                {
                    if (_sortOrderAscending)
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderBy(item => item.Descrizione));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                            case "Prezzo":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderBy(item => item.PrezzoVendita));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderByDescending(item => item.Descrizione));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                            case "Prezzo":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderByDescending(item => item.PrezzoVendita));
                                foreach (Articolo temp in ListaDaVisualizzare)
                                {
                                    if (temp.Immagine == "")
                                    {
                                        temp.IsVisibleActivityIndicator = false;
                                    }
                                    else
                                    {
                                        temp.IsVisibleActivityIndicator = true;
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // The on-sale filter runs last, on the already searched and sorted list. Where keeps
            // that order, so an ascending price list stays ascending.
            if (!OnSaleIsVisible)
            {
                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzare.Where(item => item.InOfferta == true));
                foreach (Articolo temp in ListaDaVisualizzare)
                {
                    if (temp.Immagine == "")
                    {
                        temp.IsVisibleActivityIndicator = false;
                    }
                    else
                    {
                        temp.IsVisibleActivityIndicator = true;
                    }
                }
            }

            // Empty after the on-sale filter counts as empty, even when the catalogue has
            // articles.
            if (ListaDaVisualizzare.Count > 0)
            {
                IsEmptyList = false;
            }
            else
            {
                IsEmptyList = true;
            }
            IsWaiting = false;
        }

        /// <summary>
        /// Returns the fetched catalogue or null. ExecuteAndCaptureAsync catches every exception
        /// instead of throwing. A type outside the three handled ones, such as a JSON error from
        /// deserialization, gives null at once without any retry.
        /// </summary>
        public async Task<ObservableCollection<Articolo>> LeggiArticoli()
        {
            Analytics.TrackEvent("ListinoArticoli | LeggiPrestazioni");
            ObservableCollection<Articolo> tempListaDaVisualizzareCompleta = new ObservableCollection<Articolo>();

            // Retries on WebException, HttpRequestException or TimeoutException. There are up to 5
            // retries after the first attempt, each waiting 2^attempt seconds: 2, 4, 8, 16 and 32
            // s, so about 62 s in all before the last try. A failure left after that gives null.
            var res = await Policy
            .Handle<System.Net.WebException>()
            .Or<System.Net.Http.HttpRequestException>()
            .Or<TimeoutException>()          
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAndCaptureAsync(async () =>
                await LeggiArticoli2()
            );
            // Cleared once the policy is done, not between attempts: the page's RefreshView
            // reloads the articles each time IsRefreshing turns true.
            IsWaiting = false;
            IsRefreshing = false;
            return res.Result;
        }

        /// <summary>
        /// Makes one fetch attempt, which the policy in LeggiArticoli may repeat. It raises
        /// IsRefreshing and IsWaiting at the start of each attempt, and its HttpClient is created
        /// and disposed within the attempt.
        /// </summary>
        private async Task<ObservableCollection<Articolo>> LeggiArticoli2()
        {
            IsRefreshing = true;
            IsWaiting = true;
            Exception error = null;
            string risultato = "";

            // Any exception from the key lookup, the POST or reading the body is caught here and
            // recorded in error, then thrown to the retry policy, which retries the network and
            // timeout ones and gives null once it gives up.
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    string l = "https://functions.example/api/ListaArticoli";
                    // The function key is looked up anew on each attempt, passing the endpoint
                    // address, and sent in the x-functions-key header.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(l));

                    // Serialized as a JSON object of strings, e.g.
                    // {"id_barbiere":"12","ecommerce":"1"}; the id is sent as text, not as a
                    // number.
                    Dictionary<string, string> items = new Dictionary<string, string>();
                    items.Add("id_barbiere", _id_barbiere.ToString());
                    items.Add("ecommerce", "1");

                    StringContent content = new StringContent(JsonConvert.SerializeObject(items), Encoding.UTF8, "application/json");
                    
                    // l now holds the response body in place of the address. The body is read
                    // whatever the HTTP status returned.
                    l= await (await client.PostAsync(String.Format("https://functions.example/api/ListaArticoli"), content)).Content.ReadAsStringAsync();
                    risultato = l;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("ListinoArticoli | CreateList | KO");
                throw error;
            }
            // This runs outside the try. A body that is not an article array throws here and the
            // policy turns it into null without retrying. A literal JSON null returns null, which
            // CreateList replaces with an empty list.
            return JsonConvert.DeserializeObject<ObservableCollection<Articolo>>(risultato);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }

        /// <summary>
        /// ResetImgCarrello and ListaDaVisualizzareCount apply first on every arrival. Then either
        /// the reset branch or the added-article branch runs; the reset branch returns, so one
        /// navigation never runs both.
        /// </summary>
        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {

            if (parameters.ContainsKey("ResetImgCarrello"))
            {
                IsVisibleNRighe = false;
            }

            if (parameters.ContainsKey("ListaDaVisualizzareCount"))
            {
                NRigheCarrello = parameters.GetValue<int>("ListaDaVisualizzareCount");
            }

            // An entry from the menu or first page resets the mode, reloads the catalogue and
            // clears the app-wide cart. DaFirstPage wins when both keys are present.
            if (parameters.ContainsKey("DaMenu") || parameters.ContainsKey("DaFirstPage"))
            {
                //DA MENU -> INIZIALIZZO TUTTO
                if (parameters.ContainsKey("DaFirstPage"))
                {
                    NoSelezione = true;
                    _tornaA = "FirstPage";
                    IsVisibleCarrello = false;
                }
                else
                {
                    NoSelezione = false;
                    _tornaA = "MainPage";
                    IsVisibleCarrello = true;
                }

                if (parameters.ContainsKey("id_barbiere"))
                {
                    // The value must be a boxed int; any other type makes this cast throw
                    // InvalidCastException.
                    _id_barbiere = (int)parameters["id_barbiere"];
                }

                if (parameters.ContainsKey("id_cliente"))
                {
                    _id_cliente = (int)parameters["id_cliente"];
                }             

                if (parameters.ContainsKey("nomebarbiere"))
                {
                    NomeBarbiere = parameters["nomebarbiere"].ToString();
                }

                // CreateList is not awaited. The cart is cleared and the badge hidden at once
                // while the catalogue is still loading.
                CreateList();
                App.ListaRigheCarrello.Clear();
                IsVisibleNRighe = false;
                return;
            }

            // A return from the detail page with an added article. The row takes its description,
            // image and price from the loaded catalogue, not from the parameters, and
            // QuantitaAggiunta must be a boxed decimal.
            if (parameters.ContainsKey("ID_ArticoloAggiunto"))
            {
                RigaCarrello temp = new RigaCarrello();

                if (parameters.ContainsKey("ID_ArticoloAggiunto"))
                {
                    temp.ID_Articolo = (int)parameters["ID_ArticoloAggiunto"];
                }

                if (parameters.ContainsKey("QuantitaAggiunta"))
                {
                    temp.Quantita = (decimal)parameters["QuantitaAggiunta"];
                }

                // A row is added only for a positive article id that is found in the loaded
                // catalogue; otherwise the cart is left unchanged.
                if (temp.ID_Articolo > 0 && temp.ID_Articolo > 0)
                {
                    Articolo TempArticolo = ListaDaVisualizzareCompleta.FirstOrDefault(j => j.ID == temp.ID_Articolo);
                    if (TempArticolo != null)
                    {
                        temp.Descrizione = TempArticolo.Descrizione;
                        temp.Immagine = TempArticolo.Immagine;

                        // On-sale articles are charged PrezzoVenditaInOfferta and the others
                        // PrezzoVendita.
                        if (TempArticolo.InOfferta)
                        {
                            temp.Prezzo = TempArticolo.PrezzoVenditaInOfferta;
                        }
                        else
                        {
                            temp.Prezzo = TempArticolo.PrezzoVendita;
                        }

                        // The amount is price times quantity, rounded to two decimals with halves
                        // away from zero. Example: 4.335 × 3 = 13.005 gives 13.01, and 0.99 × 2.5
                        // = 2.475 gives 2.48.
                        temp.Importo = (temp.Prezzo * temp.Quantita);
                        temp.Importo = Math.Round(temp.Importo, 2, MidpointRounding.AwayFromZero);

                        // Each add appends a new row, even for an article already in the cart, so
                        // the same article can fill several rows.
                        App.ListaRigheCarrello.Add(temp);

                    }
                }

                // The badge shows the row count and is hidden when the cart has no rows.
                if (App.ListaRigheCarrello.Count > 0)
                {
                    IsVisibleNRighe = true;
                    NRigheCarrello = App.ListaRigheCarrello.Count;
                }
                else
                {
                    IsVisibleNRighe = false;
                }

            }


        }


        /// <summary>
        /// The title argument is ignored; the platform loader always receives an empty string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        /// <summary>
        /// Forwards to the platform loader registered with DependencyService; GoCarrello shows the
        /// loader and does not call this.
        /// </summary>
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
