/*
 * Backs the cart page. On initialization it takes the shared cart rows from
 * App.ListaRigheCarrello, then loads the seller's e-commerce settings and checks article
 * availability with a remote service in parallel, and finally computes the totals.
 * LeggiDisponibilitaArticoli1 fetches availability by wrapping the HTTP call in
 * LeggiDisponibilitaArticoli2 with a Polly retry policy, and rows reported unavailable get their
 * quantity and amount zeroed. Editing or deleting a row recomputes the totals through the shared
 * order calculation, whose results are read back from App.nuovoOrdine. Confirming copies the rows
 * into App.nuovoOrdine and opens the recipient profile page, while going back tells the previous
 * page how many rows remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Polly.Timeout;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using PrismApplicationBase = Prism.PrismApplicationBase;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Also implements ILoaderInterface, whose Show and Hide forward to the platform loader, so
    /// InitializeAsync can close the loading indicator once its data is in.
    /// </summary>
    public class CarrelloViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        private INavigationService _navigationService;

        private string _nomebarbiere;

        private bool _applicazionePersonalizzaIsTrue;

        private bool _resetImgCarrello;
        private bool _iswaiting;

        private bool _isEmptyList;

        private int _nRigheCarrello;

        private int _id_cliente;
        private decimal _totaleDocumento;

        private decimal _speseTrasporto;

        private decimal _totaleArticoli;

        private ObservableCollection<RigaCarrello> _listadavisualizzare;

        /// <summary>
        /// The row commands are created on first access and then cached. SelectItemCommand and
        /// SelectRowCommand both run SceltaEffettuata, and DeleteRowCommand runs DoDeleteRow.
        /// </summary>
        private DelegateCommand<RigaCarrello> _selItemCommand;

        private DelegateCommand<RigaCarrello> _selRowCommand;

        private DelegateCommand<RigaCarrello> _selRowCommand2;

        /// <summary>
        /// Unlike the cached row commands, a new DelegateCommand is built on every read of this
        /// property, and likewise for BackCommand.
        /// </summary>
        public DelegateCommand ConfermaCommand => new DelegateCommand(GoNext);

        public DelegateCommand<RigaCarrello> DeleteRowCommand =>
            _selRowCommand2 ?? (_selRowCommand2 = new DelegateCommand<RigaCarrello>(DoDeleteRow));

        public DelegateCommand<RigaCarrello> SelectRowCommand =>
            _selRowCommand ?? (_selRowCommand = new DelegateCommand<RigaCarrello>(SceltaEffettuata));

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand<RigaCarrello> SelectItemCommand =>
            _selItemCommand ?? (_selItemCommand = new DelegateCommand<RigaCarrello>(SceltaEffettuata));

        public bool ApplicazionePersonalizzaIsTrue
        {
            get => _applicazionePersonalizzaIsTrue;
            set => SetProperty(ref _applicazionePersonalizzaIsTrue, value);
        }

        public decimal SpeseTrasporto
        {
            get => _speseTrasporto;
            set => SetProperty(ref _speseTrasporto, value);
        }

        public decimal TotaleArticoli
        {
            get => _totaleArticoli;
            set => SetProperty(ref _totaleArticoli, value);
        }

        public decimal TotaleDocumento
        {
            get => _totaleDocumento;
            set => SetProperty(ref _totaleDocumento, value);
        }

        public int NRigheCarrello
        {
            get => _nRigheCarrello;
            set => SetProperty(ref _nRigheCarrello, value);
        }

        public bool IsEmptyList
        {
            get => _isEmptyList;
            set => SetProperty(ref _isEmptyList, value);
        }

        public string NomeBarbiere
        {
            get => _nomebarbiere;
            set => SetProperty(ref _nomebarbiere, value);
        }

        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        /// <summary>
        /// InitializeAsync sets this to the same collection instance as App.ListaRigheCarrello, so
        /// rows removed here are also gone from the app-wide cart.
        /// </summary>
        public ObservableCollection<RigaCarrello> ListaDaVisualizzare
        {
            get => _listadavisualizzare;
            set => SetProperty(ref _listadavisualizzare, value);
        }

        public bool ResetImgCarrello
        {
            get => _resetImgCarrello;
            set => SetProperty(ref _resetImgCarrello, value);
        }

        /// <summary>
        /// Starts as an empty settings object and is replaced by LeggiDatiEcommerceBarbiere, which
        /// may leave it null. Whatever it holds is passed to the total calculation.
        /// </summary>
        private BarbiereImpostazioni _impostazioniBarbiere = new BarbiereImpostazioni();

        public CarrelloViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // ApplicazionePersonalizzaIsTrue is true exactly when App.ID_BarbiereAppPersonalizzata
            // is nonzero.
            if (App.ID_BarbiereAppPersonalizzata == 0)
            {
                ApplicazionePersonalizzaIsTrue = false;
            }
            else
            {
                ApplicazionePersonalizzaIsTrue = true;
            }

            // The totals stay at zero until CalcolaTotaleOrdine runs at the end of
            // InitializeAsync.
            TotaleDocumento = decimal.Zero;
            TotaleArticoli = decimal.Zero;
            SpeseTrasporto = decimal.Zero;
        }

        private async void GoNext()
        {
            // Proceeds only when at least one row is available and has a positive quantity;
            // otherwise the command does nothing. The whole list is handed to the new order,
            // unavailable or zero-quantity rows included.
            if (ListaDaVisualizzare.FirstOrDefault(j => j.Disponibile && j.Quantita > 0) != null)
            {
                App.nuovoOrdine.ElencoRighe = ListaDaVisualizzare;

                App.nuovoOrdine.id_barbiere = App.ID_Barbiere;

                await _navigationService.NavigateAsync("ProfiloDestinatario");
                               
            }            
        }

        public void GoBack()
        {
            // With no rows left the previous page receives ResetImgCarrello = true. Otherwise it
            // receives ListaDaVisualizzareCount with the number of remaining rows.
            if (ListaDaVisualizzare.Count == 0)
            {
                var paramGo = new NavigationParameters();
                paramGo.Add("ResetImgCarrello", true);

                _navigationService.GoBackAsync(paramGo);
            }
            else
            {
                var paramGo = new NavigationParameters();
                paramGo.Add("ListaDaVisualizzareCount", ListaDaVisualizzare.Count);

                _navigationService.GoBackAsync(paramGo);
            }
        }

        private async void DoDeleteRow(RigaCarrello paramData)
        {
            Analytics.TrackEvent("Carrello | DoDeleteRow");

            // The row is removed only if the user answers Si. On No the cart and its totals are
            // left unchanged.
            bool selezione = await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.CancellaRiga,
                AppResources.CancellaRigaMsg, AppResources.Si, AppResources.No);

            if (selezione)
            {
                ListaDaVisualizzare.Remove(paramData);

                CalcolaTotaleOrdine();
            }
        }

        /// <summary>
        /// Delegates the arithmetic to Ordini.CalcolaTotaleOrdine, then copies the three totals
        /// back from App.nuovoOrdine, so it relies on that call storing its results there.
        /// IsEmptyList turns true once the last row is gone.
        /// </summary>
        private async Task CalcolaTotaleOrdine()
        {
            await Ordini.CalcolaTotaleOrdine(ListaDaVisualizzare, _impostazioniBarbiere);

            SpeseTrasporto = App.nuovoOrdine.SpeseTrasporto;
            TotaleArticoli = App.nuovoOrdine.TotaleArticoli;
            TotaleDocumento = App.nuovoOrdine.TotaleDocumento;
            IsEmptyList = ListaDaVisualizzare.Count == 0;
        }

        private async void SceltaEffettuata(RigaCarrello paramData)
        {
            Analytics.TrackEvent("Carrello | SceltaEffettuata");

            // Unavailable rows can't be edited; tapping one only shows an alert.
            if (paramData.Disponibile)
            {
                // Numeric prompt prefilled with the current quantity and limited to three
                // characters, so the largest quantity that can be entered is 999.
                var result =
                    await UserDialogs.Instance.PromptAsync(new PromptConfig
                    {
                        InputType = InputType.Number,
                        MaxLength = 3,
                        CancelText = AppResources.Annulla,
                        IsCancellable = true,
                        OkText = AppResources.Modifica,
                        Text = paramData.Quantita.ToString(),
                        Title = AppResources.CambiaQuantita
                    });

                // Cancel or blank input leaves the row untouched and skips the recalculation.
                if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                {
                    // TryParse leaves 0 for text that isn't a whole number, so such input removes
                    // the row just as an explicit 0 does.
                    int.TryParse(result.Text, out int intresult);

                    if (intresult == 0)
                    {
                        ListaDaVisualizzare.Remove(paramData);
                    }
                    else
                    {
                        paramData.Quantita = intresult;
                        // The amount is price times quantity, rounded to cents with halves going
                        // away from zero. For example, price 1.125 and quantity 3 give 3.375,
                        // which is stored as 3.38.
                        paramData.Importo = paramData.Prezzo * paramData.Quantita;
                        paramData.Importo = Math.Round(paramData.Importo, 2, MidpointRounding.AwayFromZero);
                    }

                    CalcolaTotaleOrdine();
                }
            }
            else
            {
                await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Carrello,
                    AppResources.CarrelloArticoliNonDisponibili, AppResources.AlertOK);
            }
        }

        public async Task LeggiDatiEcommerceBarbiere()
        {
            Analytics.TrackEvent("Carrello | LeggiDatiEcommerceBarbiere");

            // If the result is null, _impostazioniBarbiere stays null after the alert, and that
            // value still reaches the total calculation.
            _impostazioniBarbiere = await LeggiInformazioniMancanti.LeggiDatiEcommerceBarbiere1();

            if (_impostazioniBarbiere == null)
            {
                await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Carrello,
                    AppResources.CarrelloDatiVenditoreNo, AppResources.AlertOK);
            }
        }

        public async Task VerificaDisponibilitaArticoli()
        {
            Analytics.TrackEvent("Carrello | VerificaDisponibilitaArticoli");

            // The Select's side effect runs when ToList enumerates it, so every row is first
            // marked unavailable. Only rows the service returns get their flag set from it; rows
            // it leaves out stay unavailable, and their quantity is not zeroed.
            var listaLocale = ListaDaVisualizzare.Select(c =>
            {
                c.Disponibile = false;
                return c;
            }).ToList();

            // Null means the request failed even after the retries. An empty list means the
            // service returned no articles. Both cases show the same alert.
            List<ArticoloVerificato> articoliVerificati = await LeggiDisponibilitaArticoli1();

            if (articoliVerificati != null)
            {
                if (articoliVerificati.Count > 0)
                {
                    foreach (var item in articoliVerificati)
                    {
                        // Rows are matched by article ID. Service entries for IDs not in the cart
                        // are ignored, and where the cart holds duplicate IDs only the first row
                        // is updated.
                        var riga = ListaDaVisualizzare.FirstOrDefault(j => j.ID_Articolo == item.ID);
                        
                        if (riga != null)
                        {
                            riga.Disponibile = item.Disponibile;

                            // Unavailable rows stay in the list but their quantity and amount are
                            // set to zero, so they add nothing to the totals and GoNext does not
                            // count them.
                            if (!riga.Disponibile)
                            {
                                riga.Quantita = decimal.Zero;
                                riga.Importo = decimal.Zero;
                            }
                        }
                    }
                }
                else
                {
                    await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Carrello,
                        AppResources.CarrelloEsistenzaArticoli, AppResources.AlertOK);
                }

            }
            else
            {
                await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Carrello,
                    AppResources.CarrelloEsistenzaArticoli, AppResources.AlertOK);
            }
        }

        private async Task<List<ArticoloVerificato>> LeggiDisponibilitaArticoli1()
        {
            Analytics.TrackEvent("Carrello | LeggiDisponibilitaArticoli1");

            var risultato = new List<ArticoloVerificato>();
            // Retries up to five times on network, HTTP, timeout and cancellation errors, waiting
            // 2^attempt seconds: 2, 4, 8, 16 and then 32 s. That makes at most six calls and 62 s
            // of waiting before the exception reaches the catch below.
            var policy = Policy.Handle<System.Net.WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                return await policy.ExecuteAsync(async () =>
                {
                    return await LeggiDisponibilitaArticoli2();
                });
            }
            catch (Exception)
            {
                // Once the retries run out the caller gets null, as for any other failure.
                return null;
            }
        }
        private async Task<List<ArticoloVerificato>> LeggiDisponibilitaArticoli2()
        {
            // IsWaiting covers a single attempt. It goes back to false before a failure is
            // rethrown, and the next retry sets it to true again.
            IsWaiting = true;

            Exception error = null;
            var risultato = "";

            // The article IDs go out as one pipe-separated string; articles 12 and 40, for
            // example, become "12|40".
            var temp2 = string.Join("|", ListaDaVisualizzare.Select(x => x.ID_Articolo).ToArray());

            try
            {
                {
                    using (var client = new HttpClient())
                    {
                        var url = $"https://functions.example/api/DisponibilitaArticoli";

                        // The function key header is obtained for this URL from
                        // LeggiInformazioniMancanti.RecuperaKey on each attempt, before the
                        // request is sent.
                        client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                        // The request body is a JSON object with the string fields id_barbiere and
                        // listaarticoli.
                        var request = new Dictionary<string, string>();
                        request.Add("id_barbiere", App.ID_Barbiere.ToString());
                        request.Add("listaarticoli", temp2);

                        var content = new StringContent(
                            JsonConvert.SerializeObject(request),
                            Encoding.UTF8,
                            "application/json");

                        var response = await client.PostAsync(string.Format(url), content);

                        // A non-success status throws HttpRequestException. The code below catches
                        // it and throws it again, so HTTP errors are retried just like network
                        // errors.
                        response.EnsureSuccessStatusCode();

                        var responseString = await response.Content.ReadAsStringAsync();

                        risultato = responseString;
                    }   
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            // Network, HTTP and timeout failures are thrown again so the retry policy sees them.
            // Any other exception ends up as null, which the caller reports as missing stock data.
            if (error != null)
            {
                Analytics.TrackEvent("Carrello | LeggiDisponibilitaArticoli2 | KO");
                if (error is System.Net.WebException || error is HttpRequestException ||
                    error is TimeoutException || error is TaskCanceledException)
                {
                    throw error;
                }

                return null;
            }
            
            // The response body is read as a JSON array of ArticoloVerificato, which
            // VerificaDisponibilitaArticoli matches against the cart rows.
            return JsonConvert.DeserializeObject<List<ArticoloVerificato>>(risultato);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// If id_cliente is present it must hold an int, or the cast throws. nomebarbiere is shown
        /// as text through its ToString.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            ListaDaVisualizzare = App.ListaRigheCarrello;

            if (parameters.ContainsKey("id_cliente"))
            {
                _id_cliente = (int) parameters["id_cliente"];
            }

            if (parameters.ContainsKey("nomebarbiere"))
            {   
                NomeBarbiere = parameters["nomebarbiere"].ToString();
            }

            // The settings and the availability check load concurrently. Totals are computed only
            // after both finish, so rows zeroed as unavailable are already left out of them.
            var loadingTask = new List<Task>();

            loadingTask.Add(LeggiDatiEcommerceBarbiere());
            loadingTask.Add(VerificaDisponibilitaArticoli());
            await Task.WhenAll(loadingTask);

            Hide();

            CalcolaTotaleOrdine();
        }

        /// <summary>
        /// The title parameter is not passed on; the platform loader always receives an empty
        /// message.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
