/*
 * Shows one suggested product and lets the user choose a quantity and a payment or delivery
 * option, then place an order for it. OnNavigatedTo reads the product passed under "Scheda", fills
 * the bound display properties and loads the shop's e-commerce settings and payment flags. It then
 * builds the option list and creates a one-row cart in ListaDaVisualizzare. The minus, plus and
 * buy commands rewrite that single row's quantity and amount, and totals are recomputed through
 * Ordini.CalcolaTotaleOrdine and read back from the shared App.nuovoOrdine. The commands that
 * touch row 0 need OnNavigatedTo to have run with a product first.
 */
using DebounceMonitoring;
using ObneLin.Models;
using ObneLin.Resources;
using Plugin.Calendars.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ObneLin.Helpers;

namespace ObneLin.ViewModels
{
    public class ArticoloSuggeritoViewModel : Prism.Mvvm.BindableBase, INavigatedAware, ILoaderInterface
    {
        private INavigationService _navigationService;

        /// <summary>
        /// These command properties build a new DelegateCommand on every get, while
        /// SelectPagamentoMerceCommand keeps its single instance in the backing field.
        /// </summary>
        public DelegateCommand MaggioriInfoCommand => new DelegateCommand(DoMaggioriInfo);
        /// <summary>
        /// It is never assigned in this class, yet DoMinus, DoPlus and DoCompra execute it when the
        /// quantity hits a limit, so it must be set before those run.
        /// </summary>
        public ICommand ShakeCommandQ { get; set; }
        public DelegateCommand CompraCommand => new DelegateCommand(DoCompra);
        public DelegateCommand MinusCommand => new DelegateCommand(DoMinus);
        public DelegateCommand PlusCommand => new DelegateCommand(DoPlus);
        public DelegateCommand AnnullaCommand => new DelegateCommand(DoAnnulla);
        private DelegateCommand<Ordinamento> _selPagamentoMerceCommand;
        public DelegateCommand<Ordinamento> SelectPagamentoMerceCommand => _selPagamentoMerceCommand ?? (_selPagamentoMerceCommand = new DelegateCommand<Ordinamento>(SceltaPagamentoMerceSelezionato));

        bool _inOfferta;
        bool _isVisibleMaggioriInfo;
        string _url;
        string _descrizione;
        string _colore;
        string _prezzoVendita;
        string _prezzoVenditaInOfferta;
        string _descrizioneLunga;
        /// <summary>
        /// Kept as text for the entry field and parsed with int.TryParse on each command, so
        /// non-numeric input reads as 0.
        /// </summary>
        string _quantita;
        string _suggerimento;

        int _id_Articolo;

        public bool IsVisibleMaggioriInfo
        {
            get => _isVisibleMaggioriInfo;
            set => SetProperty(ref _isVisibleMaggioriInfo, value);
        }

        public string Url
        {
            get => _url; set => SetProperty(ref _url, value);
        }

        public string Suggerimento
        {
            get => _suggerimento; set => SetProperty(ref _suggerimento, value);
        }

        public Ordinamento PagamentoMerceSelezionato
        {
            get => _pagamentoMerceSelezionato;
            set => SetProperty(ref _pagamentoMerceSelezionato, value);
        }


        public ObservableCollection<Ordinamento> ListaPagamentoMerce
        {
            get { return _listaPagamentoMerce; }
            set { SetProperty(ref _listaPagamentoMerce, value); }
        }


        private decimal _speseTrasporto;
        public decimal SpeseTrasporto
        {
            get { return _speseTrasporto; }
            set { SetProperty(ref _speseTrasporto, value); }
        }

        private decimal _totaleArticoli;
        public decimal TotaleArticoli
        {
            get { return _totaleArticoli; }
            set { SetProperty(ref _totaleArticoli, value); }
        }

        private decimal _totaleDocumento;
        public decimal TotaleDocumento
        {
            get { return _totaleDocumento; }
            set { SetProperty(ref _totaleDocumento, value); }
        }

        /// <summary>
        /// The product received through navigation, whose prices feed the cart row.
        /// </summary>
        Models.Articolo SchedaDaVisualizzare;

        public string Quantita
        {
            get => _quantita; set => SetProperty(ref _quantita, value);
        }

        public string DescrizioneLunga
        {
            get => _descrizioneLunga; set => SetProperty(ref _descrizioneLunga, value);
        }


        Xamarin.Forms.ImageSource _imageSourceArticolo;
        public Xamarin.Forms.ImageSource FotoArticolo
        {
            get => _imageSourceArticolo; set => SetProperty(ref _imageSourceArticolo, value);
        }

        /// <summary>
        /// A cart with exactly one row for this product, created in OnNavigatedTo and handed to
        /// App.nuovoOrdine by Compra.
        /// </summary>
        ObservableCollection<RigaCarrello> ListaDaVisualizzare;
        public string PrezzoVenditaInOfferta
        {
            get => _prezzoVenditaInOfferta; set => SetProperty(ref _prezzoVenditaInOfferta, value);
        }

        public bool InOfferta
        {
            get => _inOfferta; set => SetProperty(ref _inOfferta, value);
        }

        public string PrezzoVendita
        {
            get => _prezzoVendita; set => SetProperty(ref _prezzoVendita, value);
        }

        public string Colore
        {
            get => _colore; set => SetProperty(ref _colore, value);
        }

        public string Descrizione
        {
            get => _descrizione; set => SetProperty(ref _descrizione, value);
        }

        private Ordinamento _pagamentoMerceSelezionato;
        private ObservableCollection<Ordinamento> _listaPagamentoMerce;
        /// <summary>
        /// Starts as an empty settings object, but LeggiDatiEcommerceBarbiere replaces it and may
        /// leave it null, and it is passed on to the total calculation as is.
        /// </summary>
        private BarbiereImpostazioni _impostazioniBarbiere = new BarbiereImpostazioni();

        public ArticoloSuggeritoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Defaults shown before OnNavigatedTo supplies the product's own values.
            Colore = "#FFFFFF";
            Quantita = "1";
            ListaPagamentoMerce = new ObservableCollection<Ordinamento>();
        }

        /// <summary>
        /// Works like a radio group: the previous choice is reset to white and transparent and
        /// marked inactive, then the new one is highlighted with the app resource "ColoreVM". On
        /// the first call from OnNavigatedTo the previous and new items are the same object, so it
        /// ends highlighted.
        /// </summary>
        private void SceltaPagamentoMerceSelezionato(Ordinamento paramData)
        {
            PagamentoMerceSelezionato.ColorePeriodo = Color.White;
            PagamentoMerceSelezionato.ColoreSfera = Color.Transparent;
            PagamentoMerceSelezionato.IsActive = false;

            PagamentoMerceSelezionato = paramData;
            paramData.ColoreSfera = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;
        }

        /// <summary>
        /// When no settings come back, the user gets an alert and the field stays null.
        /// </summary>
        public async Task LeggiDatiEcommerceBarbiere()
        {
            _impostazioniBarbiere = await LeggiInformazioniMancanti.LeggiDatiEcommerceBarbiere1();

            if (_impostazioniBarbiere == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ObneLin.Resources.AppResources.Carrello, ObneLin.Resources.AppResources.CarrelloDatiVenditoreNo, ObneLin.Resources.AppResources.AlertOK);
            }

        }

        /// <summary>
        /// The system launcher opens the product page, and the button bound to
        /// IsVisibleMaggioriInfo is hidden when Url is empty.
        /// </summary>
        public void DoMaggioriInfo()
        {
            if (string.IsNullOrEmpty(Url))
                return;
            Launcher.OpenAsync(new Uri(Url));
        }

        /// <summary>
        /// Only the lower bound is checked here. A typed "0" or "abc" gives q below 1, which shakes
        /// the field and places no order, while a typed "150" goes through as 150.
        /// </summary>
        public void DoCompra()
        {
            int q;
            int.TryParse(Quantita, out q);
            if (q < 1)
            {
                q = 1;
                ShakeCommandQ.Execute(null);
                return;
            }

            // The typed quantity is the one ordered, not only what −/+ left in the row.
            ListaDaVisualizzare[0].Quantita = q;
            // The row amount is unit price times quantity, for example 12.50 × 3 = 37.50.
            ListaDaVisualizzare[0].Importo = ListaDaVisualizzare[0].Prezzo * q;
            CalcolaTotaleOrdine();
            Compra();
        }


        /// <summary>
        /// Fills the shared App.nuovoOrdine with the cart row, the shop id and a customer record,
        /// creating that record if absent, then moves to the closing page.
        /// </summary>
        async Task Compra()
        {
            App.nuovoOrdine.ElencoRighe = ListaDaVisualizzare;
            App.nuovoOrdine.id_barbiere = App.ID_Barbiere;


            if (App.nuovoOrdine.cliente == null)
                App.nuovoOrdine.cliente = new ClienteFatturazione();

            App.nuovoOrdine.cliente.ID = App.ID_Cliente;
            App.nuovoOrdine.cliente.Cognome = App.NomeCliente;
            // Blanking these every time means a customer object left from an earlier order keeps
            // none of its old address values. Only ID, surname and phone get real data.
            App.nuovoOrdine.cliente.Nome = "";
            App.nuovoOrdine.cliente.Indirizzo = "";
            App.nuovoOrdine.cliente.Comune = "";
            App.nuovoOrdine.cliente.CAP = "";
            App.nuovoOrdine.cliente.Provincia = "";
            App.nuovoOrdine.cliente.CodiceFiscale = "";
            App.nuovoOrdine.cliente.email = "";
            App.nuovoOrdine.cliente.Destinatario = "";
            App.nuovoOrdine.cliente.DestinatarioIndirizzo = "";
            App.nuovoOrdine.cliente.DestinatarioComune = "";
            App.nuovoOrdine.cliente.DestinatarioCAP = "";
            App.nuovoOrdine.cliente.DestinatarioProvincia = "";            
            // The phone number is read from local storage rather than from App.
            App.nuovoOrdine.cliente.NCellulare = await ScriviLeggiDatiLocali.LeggiNCellulare();


            App.nuovoOrdine.cliente.ID = App.ID_Cliente;

            // The delivery mode comes from comparing the localized label. Any choice other than
            // electronic payment means pickup in store, as does no selection when no option was
            // offered.
            if (PagamentoMerceSelezionato?.Descrizione == ObneLin.Resources.AppResources.PagamentoElettronico)
            {
                App.nuovoOrdine.cliente.RitiroInNegozio = false;
            }
            else
            {
                App.nuovoOrdine.cliente.RitiroInNegozio = true;
            }

            // Show passes an empty title to the loader whatever text is given here, and a 200 ms
            // pause precedes the navigation to "FineOrdine".
            Show("un attimo...");
            await System.Threading.Tasks.Task.Delay(200);
            await _navigationService.NavigateAsync("FineOrdine");
        }

        /// <summary>
        /// Hands the cart and the shop settings to Ordini.CalcolaTotaleOrdine. It then copies
        /// shipping, items total and document total from App.nuovoOrdine into the bound properties
        /// so the view shows them.
        /// </summary>
        async Task CalcolaTotaleOrdine()
        {
            await Ordini.CalcolaTotaleOrdine(ListaDaVisualizzare, _impostazioniBarbiere);

            SpeseTrasporto = App.nuovoOrdine.SpeseTrasporto;
            TotaleArticoli = App.nuovoOrdine.TotaleArticoli;
            TotaleDocumento = App.nuovoOrdine.TotaleDocumento;
        }

        /// <summary>
        /// A value of "5" becomes 4. A value of "1" becomes 0 and is clamped back to 1 with a
        /// shake, and "abc" parses to 0, drops to -1 and is also clamped to 1.
        /// </summary>
        public void DoMinus()
        {
            int q;
            int.TryParse(Quantita, out q);
            q--;
            if (q < 1)
            {
                q = 1;
                ShakeCommandQ.Execute(null);
            }
            Quantita = q.ToString();
            ListaDaVisualizzare[0].Quantita = q;
            ListaDaVisualizzare[0].Importo = ListaDaVisualizzare[0].Prezzo * q;
            CalcolaTotaleOrdine();
        }

        /// <summary>
        /// A value of "99" becomes 100 and is clamped back to 99 with a shake, while "abc" parses
        /// to 0 and becomes 1.
        /// </summary>
        public void DoPlus()
        {
            int q;
            int.TryParse(Quantita, out q);
            q++;
            if (q > 99)
            {
                q = 99;
                ShakeCommandQ.Execute(null);
            }
            Quantita = q.ToString();
            ListaDaVisualizzare[0].Quantita = q;
            ListaDaVisualizzare[0].Importo = ListaDaVisualizzare[0].Prezzo * q;
            CalcolaTotaleOrdine();
        }

        /// <summary>
        /// On iOS this is a relative navigation to MainPage. Elsewhere the leading slash makes it
        /// an absolute Prism URI that resets the navigation stack. Both run without animation.
        /// </summary>
        public void DoAnnulla()
        {
            if (Device.RuntimePlatform == Device.iOS)
                _navigationService.NavigateAsync("MainPage", null, null, false);
            else
                _navigationService.NavigateAsync("/MainPage", null, null, false);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Everything depends on the "Scheda" parameter. Without it the page goes straight back.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                SchedaDaVisualizzare = (Models.Articolo)parameters["Scheda"];
                _id_Articolo = SchedaDaVisualizzare.ID;

                Url = SchedaDaVisualizzare.Url;
                // The more-info button is shown only when the product has a link.
                if (string.IsNullOrEmpty(Url))
                    IsVisibleMaggioriInfo = false;
                else
                    IsVisibleMaggioriInfo = true;

                Descrizione = SchedaDaVisualizzare.Descrizione;
                Colore = SchedaDaVisualizzare.Colore;
                // The "##0.00" format always gives two decimals and at least one integer digit, so
                // 7.5 shows as "7.50" and 0.5 as "0.50", using the current culture's separator.
                PrezzoVendita = SchedaDaVisualizzare.PrezzoVendita.ToString("##0.00");
                InOfferta = SchedaDaVisualizzare.InOfferta;
                PrezzoVenditaInOfferta = SchedaDaVisualizzare.PrezzoVenditaInOfferta.ToString("##0.00");
                FotoArticolo = SchedaDaVisualizzare.Immagine;
                Suggerimento = SchedaDaVisualizzare.Suggerimento;
                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;

                // The settings must be loaded before the totals are computed below, because
                // CalcolaTotaleOrdine passes them on.
                await LeggiDatiEcommerceBarbiere();
                bool paypal = await LeggiInformazioniMancanti.LeggiPayPalBarbiere(App.ID_Barbiere);
                bool ritiroinnegozio = await LeggiInformazioniMancanti.LeggiRitiroInNegozioBarbiere(App.ID_Barbiere);


                // Options are added only for enabled flags, with electronic payment first. It
                // therefore becomes the default when PayPal is enabled, and pickup is the default
                // otherwise. Each option starts dimmed at half opacity.
                if (paypal)
                    ListaPagamentoMerce.Add(new Ordinamento
                    {
                        Descrizione = ObneLin.Resources.AppResources.PagamentoElettronico,
                        ColoreSfera = Color.Transparent,
                        ColorePeriodo = Color.White,
                        IsActive = false,
                        Opacity = 0.5f
                    });


                if (ritiroinnegozio)
                    ListaPagamentoMerce.Add(new Ordinamento
                    {
                        Descrizione = ObneLin.Resources.AppResources.RitiroInNegozio,
                        ColoreSfera = Color.Transparent,
                        ColorePeriodo = Color.White,
                        IsActive = false,
                        Opacity = 0.5f
                    });



                // With neither flag set the list stays empty and PagamentoMerceSelezionato remains
                // unset.
                if (ListaPagamentoMerce.Count > 0)
                {
                    PagamentoMerceSelezionato = ListaPagamentoMerce[0];
                    SceltaPagamentoMerceSelezionato(PagamentoMerceSelezionato);
                }



                // The single cart row starts at quantity 1 at the offer price when the product is
                // on offer. For example, a price of 20 with an offer price of 15 and InOfferta
                // true gives Prezzo 15 and Importo 15.
                ListaDaVisualizzare = new ObservableCollection<RigaCarrello>();
                var RaggruppamentoRighe = new RigaCarrello();

                RaggruppamentoRighe.ID_Articolo = _id_Articolo;
                RaggruppamentoRighe.Quantita = 1;
                RaggruppamentoRighe.Descrizione = Descrizione;

                if (InOfferta)
                    RaggruppamentoRighe.Prezzo = SchedaDaVisualizzare.PrezzoVenditaInOfferta;
                else
                    RaggruppamentoRighe.Prezzo = SchedaDaVisualizzare.PrezzoVendita;
                RaggruppamentoRighe.Importo = RaggruppamentoRighe.Prezzo * RaggruppamentoRighe.Quantita;

                ListaDaVisualizzare.Add(RaggruppamentoRighe);

                // Gives the view its first totals for quantity 1.
                CalcolaTotaleOrdine();

            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Show and Hide fulfil ILoaderInterface by forwarding to the platform loader obtained from
        /// DependencyService.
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
