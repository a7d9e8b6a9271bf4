/*
 * Drives the customer's gift card list. On arrival it loads the cards, either from a one-day file
 * cache or by posting to a remote function with retries, keeps them as the full list and shows a
 * filtered, sorted copy. Filtra rebuilds the shown list from the full list, the search text and
 * LockIsVisible (which decides whether spent cards appear), and formats both amounts as strings
 * for the row template. Refresh clears the cache entry and reloads, and Lock toggles spent cards
 * and filters again.
 */
using Xamarin.Forms;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObneLin.Models;
using ObneLin.Views;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using ObneLin.Helpers;
using ObneLin.Resources;
using Newtonsoft.Json;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Polly;
using Xamarin.Essentials;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware, so Prism calls OnNavigatedTo whenever the page is shown, and
    /// that call triggers a load.
    /// </summary>
    public class ElencoGiftCardViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Backing fields for the two commands that are built lazily on first read, so the view
        /// always gets the same instance of each.
        /// </summary>
        DelegateCommand<string> _testofiltro;
        DelegateCommand<AbbonamentiGiftCardCliente> _selezionaCartaRegaloDaModificareCommand;

        INavigationService _navigationService;
        private bool _isWaiting; public bool IsWaiting { get { return _isWaiting; } set { SetProperty(ref _isWaiting, value); } }
        private bool _listaIsEmpty; public bool ListaIsEmpty { get { return _listaIsEmpty; } set { SetProperty(ref _listaIsEmpty, value); } }
        private bool _lockIsVisible; public bool LockIsVisible { get { return _lockIsVisible; } set { SetProperty(ref _lockIsVisible, value); } }
        private bool _isRefreshing; public bool IsRefreshing { get { return _isRefreshing; } set { SetProperty(ref _isRefreshing, value); } }
        private string _testoricerca; public string TestoRicerca { get { return _testoricerca; } set { SetProperty(ref _testoricerca, value); } }
        private string _testoListaVuota; public string TestoListaVuota { get { return _testoListaVuota; } set { SetProperty(ref _testoListaVuota, value); } }
        private ObservableCollection <AbbonamentiGiftCardCliente> _listadavisualizzare; public ObservableCollection<AbbonamentiGiftCardCliente> ListaDaVisualizzare { get { return _listadavisualizzare; } set { SetProperty(ref _listadavisualizzare, value); } }

        /// <summary>
        /// Holds everything LeggiListaGiftCards returned. Filtra only reads it and replaces
        /// ListaDaVisualizzare, so clearing the search restores the full set without a new request.
        /// After a failed load, CreateList sets it to null, and Filtra then returns at once.
        /// </summary>
        ObservableCollection<AbbonamentiGiftCardCliente> ListaDaVisualizzareCompleta = new ObservableCollection<AbbonamentiGiftCardCliente>();

        /// <summary>
        /// BackCommand, RefreshCommand and LockCommand create a new command on each read, unlike
        /// the two cached commands.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand<string> FiltroCommand { get { return _testofiltro ?? (_testofiltro = new DelegateCommand<string>(Filtra)); } }
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);
        public DelegateCommand LockCommand => new DelegateCommand(Lock);
        public DelegateCommand<AbbonamentiGiftCardCliente> SelezionaCartaRegaloDaModificareCommand { get { return _selezionaCartaRegaloDaModificareCommand ?? (_selezionaCartaRegaloDaModificareCommand = new DelegateCommand<AbbonamentiGiftCardCliente>(Modification)); } }

        public ElencoGiftCardViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Starts busy so the view shows waiting until the first load in OnNavigatedTo
            // finishes.
            IsWaiting = true;
        }

        public void GoBack()
        {
            // On iOS the relative name pushes MainPage onto the current stack; elsewhere the
            // leading slash makes the navigation absolute, replacing the stack. Both calls pass no
            // parameters, leave the modal choice to Prism and turn animation off.
            if (Device.RuntimePlatform == "iOS")
                _navigationService.NavigateAsync("MainPage", null, null, false);
            else
                _navigationService.NavigateAsync("/MainPage", null, null, false);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Runs on every arrival at the page, including a return from a page pushed on top, so the
        /// list is read again each time, from the cache while that is valid.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await CreateList();
            IsWaiting = false;
        }

        public async System.Threading.Tasks.Task CreateList()
        {
            Analytics.TrackEvent("ElencoGiftCards | CreateList ");

            // A null result means the load failed after all retries, and an empty one means the
            // service found nothing. Both cases end with an alert and the empty-list text, and
            // only a non-empty list reaches Filtra.
            ListaDaVisualizzareCompleta = await LeggiListaGiftCards();

            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    // Filtra filters by TestoRicerca, so the current search text still applies
                    // after a reload.
                    Filtra("");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Elenco Gift Cards", "Nessuna carta regalo trovata.", "OK");
                    TestoListaVuota = AppResources.NessunaCartaRegaloDaVisualizzare;
                    ListaIsEmpty = true;
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Elenco Abbonamenti", "Nessua carta regalo trovata.", "OK");
                TestoListaVuota = AppResources.NessunaCartaRegaloDaVisualizzare;
                ListaIsEmpty = true;
            }
        }

        /// <summary>
        /// A card is spent when Quantita equals QuantitaConsumata. With LockIsVisible false, spent
        /// cards are left out; with it true, every card is kept. Example: a card at 3 and 3 stays
        /// hidden until Lock is pressed, while one at 3 and 2 always shows. Null and empty search
        /// text take the same path over the full list. Any other text first keeps only the cards
        /// whose NominativoCliente contains it.
        /// </summary>
        private async void Filtra(string paramData)
        {
            Analytics.TrackEvent("ElencoAbbonamenti | Filtra ");

            if (ListaDaVisualizzareCompleta == null)
                return;

            IsWaiting = true;

            if (TestoRicerca != null)
            {
                if (TestoRicerca != "")
                {
                    try
                    {
                        // ToLower on both sides makes the match ignore case, so searching ros
                        // finds Rossi. A card with a null NominativoCliente throws while the
                        // collection is built; the catch below then leaves the previously shown
                        // list in place.
                        ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>
                        (from item in ListaDaVisualizzareCompleta
                         where item.NominativoCliente.ToLower().Contains(TestoRicerca.ToLower())
                         orderby item.NominativoCliente descending
                         select item);


                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                            TestoListaVuota = AppResources.NessunaCartaRegaloDaVisualizzare;
                        }
                        else
                        {
                            // The descending order from the search is replaced by ascending order
                            // by name in both branches below.
                            if (LockIsVisible == false)
                            {
                                ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>
                                (from item in ListaDaVisualizzare
                                 where item.Quantita != item.QuantitaConsumata
                                 orderby item.NominativoCliente
                                 select item);

                                if (ListaDaVisualizzare.Count == 0)
                                {
                                    ListaIsEmpty = true;
                                    TestoListaVuota = AppResources.NessunaCartaRegaloAttivaDaVisualizzare;
                                }
                            }
                            else
                            {
                                ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzare.OrderBy(item => item.NominativoCliente));
                                if (ListaDaVisualizzare.Count == 0)
                                {
                                    ListaIsEmpty = true;
                                    TestoListaVuota = AppResources.NessunaCartaRegaloDaVisualizzare;
                                }
                            }

                            // The format ##0.00 always gives two decimals and at least one integer
                            // digit, with the current culture's separator: 50 becomes 50.00 and
                            // 0.5 becomes 0.50. The total string comes from Importo, and the row
                            // template binds these strings rather than the numbers.
                            foreach (var item in ListaDaVisualizzare)
                            {
                                item.ImportoTotaleStringa = item.Importo.ToString("##0.00");
                                item.ImportoConsumatoStringa = item.ImportoConsumato.ToString("##0.00");
                            }

                            // Recomputed after filtering, so a search with results clears a true
                            // value left by an earlier empty search.
                            ListaIsEmpty = ListaDaVisualizzare.Count == 0;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Empty search text follows the same rules as the null case below, applied to
                    // the full list with no name filter.
                    if (LockIsVisible == false)
                    {
                        ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>
                                (from item in ListaDaVisualizzareCompleta
                                 where item.Quantita != item.QuantitaConsumata
                                 orderby item.NominativoCliente
                                 select item);

                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                            TestoListaVuota = AppResources.NessunaCartaRegaloAttivaDaVisualizzare;
                        }
                        else
                        {
                            ListaIsEmpty = false;
                            foreach (var item in ListaDaVisualizzare)
                            {
                                item.ImportoTotaleStringa = item.Importo.ToString("##0.00");
                                item.ImportoConsumatoStringa = item.ImportoConsumato.ToString("##0.00");
                            }
                        }
                    }
                    else
                    {
                        ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.OrderBy(item => item.NominativoCliente));
                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                            TestoListaVuota = AppResources.NessunaCartaRegaloDaVisualizzare;
                        }
                        else
                        {
                            ListaIsEmpty = false;
                            foreach (var item in ListaDaVisualizzare)
                            {
                                item.ImportoTotaleStringa = item.Importo.ToString("##0.00");
                                item.ImportoConsumatoStringa = item.ImportoConsumato.ToString("##0.00");
                            }
                        }
                    }
                }
            }
            else
            {
                if (LockIsVisible == false)
                {
                    ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>
                    (from item in ListaDaVisualizzareCompleta
                     where item.Quantita != item.QuantitaConsumata
                     orderby item.NominativoCliente
                     select item);

                    if (ListaDaVisualizzare.Count == 0)
                    {
                        ListaIsEmpty = true;
                        TestoListaVuota = AppResources.NessunaCartaRegaloAttivaDaVisualizzare;
                    }
                    else
                    {
                        ListaIsEmpty = false;
                        foreach (var item in ListaDaVisualizzare)
                        {
                            item.ImportoTotaleStringa = item.Importo.ToString("##0.00");
                            item.ImportoConsumatoStringa = item.ImportoConsumato.ToString("##0.00");
                        }
                    }
                }
                else
                {
                    ListaDaVisualizzare = new ObservableCollection<AbbonamentiGiftCardCliente>(ListaDaVisualizzareCompleta.OrderBy(item => item.NominativoCliente));
                    if (ListaDaVisualizzare.Count == 0)
                    {
                        ListaIsEmpty = true;
                        TestoListaVuota = AppResources.NessunaCartaRegaloDaVisualizzare;
                    }
                    else
                    {
                        ListaIsEmpty = false;
                        foreach (var item in ListaDaVisualizzare)
                        {
                            item.ImportoTotaleStringa = item.Importo.ToString("##0.00");
                            item.ImportoConsumatoStringa = item.ImportoConsumato.ToString("##0.00");
                        }
                    }
                }
            }

            // Reached on every path except the early return for a null full list, including after
            // an exception caught in the search branch.
            IsWaiting = false;
        }
        private async void Refresh()
        {
            // A true result from DebounceHere ends the call without a reload.
            if (DebounceMonitoring.DebounceMonitor.DebounceHere(this)) return;

            Analytics.TrackEvent("ElencoAbbonamenti | Refresh");

            IsRefreshing = true;
            // Must match the key built in LeggiListaGiftCards exactly, for example
            // LeggiListaGiftCards|42 for ID_Barbiere 42. Emptying the key makes the next load call
            // the service, whether online or offline.
            string url = "LeggiListaGiftCards|" + App.ID_Barbiere.ToString();
            Barrel.Current.Empty(key: url);
            await CreateList();
            IsRefreshing = false;
        }

        public void Lock()
        {
            Analytics.TrackEvent("ElencoAbbonamenti | Lock ");

            // Flips whether spent cards are shown, announces the new state in a toast and
            // refilters with the current search text.
            LockIsVisible = !LockIsVisible;
            if (LockIsVisible)
                Toast("Abbonamenti CHIUSI visibili");
            else
                Toast("Abbonamenti CHIUSI nascosti");
            Filtra("");
        }

        private static void Toast(string Testo)
        {
            var config = new ToastConfig(Testo);
            // The toast lasts 1000 ms with opaque black text. Its background comes from the
            // app-level PrimaryColor resource, which must be a Xamarin.Forms Color for both casts
            // to succeed.
            config.SetDuration(1000);
            config.MessageTextColor = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            config.SetBackgroundColor((System.Drawing.Color)(Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            UserDialogs.Instance.Toast(config);
        }

        private async void Modification(AbbonamentiGiftCardCliente paramData)
        {
            // Only the card's ID is passed, under the key id; a null parameter throws here before
            // any navigation.
            var navigationParams = new NavigationParameters
            {
                { "id", paramData.ID }
            };
            await _navigationService.NavigateAsync("ListaPrenotazioniAssociateGiftCard", navigationParams);
        }

        private async Task<ObservableCollection<AbbonamentiGiftCardCliente>> LeggiListaGiftCards()
        {
            Analytics.TrackEvent("ElencoGiftCardsCliente | LeggiListaGiftCards ");

            // The key is built from App.ID_Barbiere, and Refresh builds the same string to clear
            // the entry.
            string url = "LeggiListaGiftCards|" + App.ID_Barbiere.ToString();

            ObservableCollection<AbbonamentiGiftCardCliente> ListaAbbonamenti = new ObservableCollection<AbbonamentiGiftCardCliente>();

            // Offline, any cached copy is returned, even an expired one; online, only an unexpired
            // one is. Without a usable copy, both cases go on to the request.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key: url))
                {
                    return Barrel.Current.Get<ObservableCollection<AbbonamentiGiftCardCliente>>(key: url);
                }
            }
            else
            {
                if (Barrel.Current.IsExpired(key: url) == false)
                {
                    if (Barrel.Current.Exists(key: url))
                    {
                        return Barrel.Current.Get<ObservableCollection<AbbonamentiGiftCardCliente>>(key: url);
                    }
                }
            }

            // Retries only on WebException, HttpRequestException and TimeoutException, up to 5
            // times after the first try. The waits are 2 to the power n seconds (2, 4, 8, 16 and
            // 32), so about 62 seconds pass before the outcome is Failure.
            var res = await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(
                    retryCount: 5,
                    sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => { return await LeggiListaGiftCards2(); });
            // A failed outcome still reaches the assignment below; the null it yields is skipped
            // by the cache check.
            if (res.Outcome == OutcomeType.Failure)
                await Application.Current.MainPage.DisplayAlert("Elenco Gift Cards Cliente", "Ci sono stati dei problemi con la creazione " +
                    "dell'elenco delle gift cards per il cliente scelto.", "OK");
            ListaAbbonamenti = res.Result;

            if (ListaAbbonamenti != null)
            {
                if (ListaAbbonamenti.Count > 0)
                {
                    // Only a non-empty list is cached, for one day, so an empty reply is requested
                    // again on every visit.
                    Barrel.Current.Add(key: url, data: ListaAbbonamenti, expireIn: TimeSpan.FromDays(1));
                }
            }

            return ListaAbbonamenti;
        }

        /// <summary>
        /// Posts the business and client ids as JSON and deserializes the reply. A failure is
        /// thrown to the retry policy; once it gives up, LeggiListaGiftCards shows an alert and the
        /// list is null, which it treats as "no cards".
        /// </summary>
        private async Task<ObservableCollection<AbbonamentiGiftCardCliente>> LeggiListaGiftCards2()
        {
            Analytics.TrackEvent("ElencoGiftCardsCliente | LeggiListaGiftCards2 ");

            // Set on each attempt and cleared before the result or the exception leaves, so the
            // busy flag drops even while the policy waits between retries.
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            ObservableCollection<AbbonamentiGiftCardCliente> lista = null;

            try
            {
                using (var client = new HttpClient())
                {
                    // Chiamata API Azure Function     
                    var url = @"https://functionapp.example/api/ListaGiftCards";

                    // The function key is fetched for this URL and sent in the x-functions-key
                    // header.
                    string AzureFunctionKEY = await LeggiInformazioniMancanti.RecuperaKey(url);
                    url = string.Format(url);

                    client.DefaultRequestHeaders.Add("x-functions-key", AzureFunctionKEY);

                    Dictionary<string, string> values = new Dictionary<string, string>();
                    // A positive ID_BarbiereAppPersonalizzata replaces ID_Barbiere in the body.
                    // With ID_Barbiere 12 and ID_Cliente 7 the body is
                    // {"id_barbiere":"12","id_cliente":"7"}, with both values sent as strings.
                    if (App.ID_BarbiereAppPersonalizzata > 0)
                        values.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString());
                    else
                        values.Add("id_barbiere", App.ID_Barbiere.ToString());
                    values.Add("id_cliente", App.ID_Cliente.ToString());
                    StringContent data = new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(url, data)).Content.ReadAsStringAsync();
                    // A reply of null yields a null list. A body that is not a JSON array of cards
                    // throws and is rethrown below, but the policy retries only the three network
                    // exception types.
                    lista = JsonConvert.DeserializeObject<ObservableCollection<AbbonamentiGiftCardCliente>>(risultato);
                }
            }
            catch (Exception e)
            {
                // The exception is held so that IsWaiting can be cleared first; it is then
                // rethrown so the retry policy can check its type.
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("ElencoGiftCards | LeggiListaGiftCards2 | KO");
                throw error;
            }
            else
            {
                return lista;
            }
        }
    }
}
