/*
 * Backs an article detail page. OnNavigatedTo copies the article passed as "Scheda" into bindable
 * display properties and sets the starting quantity from its stock. DoMinus and DoPlus step the
 * quantity text within 1 and Disponibilita, and DoAdd checks it before going back with the article
 * ID and the chosen quantity. Each out-of-range step triggers ShakeCommandQ, so that command must
 * be assigned from outside before any bound is hit. Without a "Scheda" parameter the page
 * navigates straight back.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ObneLin.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class DettaglioArticoloViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;

        private bool _inOfferta;
        private bool _isVisibleQuantita;

        private string _descrizione;
        private string _colore;
        private string _prezzoVendita;
        private string _prezzoVenditaInOfferta;
        private string _descrizioneLunga;
        /// <summary>
        /// The quantity is kept as text for binding, and each command parses it again.
        /// </summary>
        private string _quantita;

        private int _id_Articolo;

        /// <summary>
        /// Executed with a null argument whenever a quantity is clamped; if it is never assigned,
        /// those clamping paths throw.
        /// </summary>
        public ICommand ShakeCommandQ { get; set; }

        private int _disponibilita;

        private Articolo SchedaDaVisualizzare;

        private ImageSource _imageSourceArticolo;

        private ObservableCollection<Articolo> ListaDaVisualizzare;

        private ObservableCollection<Articolo> ListaDaVisualizzareCompleta;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand AddCommand => new DelegateCommand(DoAdd);

        public DelegateCommand MinusCommand => new DelegateCommand(DoMinus);

        public DelegateCommand PlusCommand => new DelegateCommand(DoPlus);

        public bool IsVisibleQuantita
        {
            get => _isVisibleQuantita;
            set => SetProperty(ref _isVisibleQuantita, value);
        }

        public int Disponibilita
        {
            get => _disponibilita;
            set => SetProperty(ref _disponibilita, value);
        }

        public string Quantita
        {
            get => _quantita;
            set => SetProperty(ref _quantita, value);
        }

        public string DescrizioneLunga
        {
            get => _descrizioneLunga;
            set => SetProperty(ref _descrizioneLunga, value);
        }

        public ImageSource FotoArticolo
        {
            get => _imageSourceArticolo;
            set => SetProperty(ref _imageSourceArticolo, value);
        }

        public string PrezzoVenditaInOfferta
        {
            get => _prezzoVenditaInOfferta;
            set => SetProperty(ref _prezzoVenditaInOfferta, value);
        }

        public bool InOfferta
        {
            get => _inOfferta;
            set => SetProperty(ref _inOfferta, value);
        }

        public string PrezzoVendita
        {
            get => _prezzoVendita;
            set => SetProperty(ref _prezzoVendita, value);
        }
        public string Colore
        {
            get => _colore;
            set => SetProperty(ref _colore, value);
        }
        public string Descrizione
        {
            get => _descrizione;
            set => SetProperty(ref _descrizione, value);
        }

        public DettaglioArticoloViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // Default colour until OnNavigatedTo loads the article's own.
            Colore = "#FFFFFF";
        }

        public void DoAdd()
        {
            // The text is parsed as a decimal, and text that doesn't parse becomes 0 and falls
            // into the below-one branch.
            decimal.TryParse(Quantita, out decimal quantitaScelta);

            // Below one or above stock the page stays open and shakes. An over-stock value is
            // replaced by the stock figure, so a second press can succeed; for example, 7 with
            // Disponibilita 5 sets Quantita to 5.
            if (quantitaScelta < 1)
            {
                quantitaScelta = 1;

                ShakeCommandQ.Execute(null);
            }
            else if (quantitaScelta > Disponibilita)
            {
                Quantita = Disponibilita.ToString();

                ShakeCommandQ.Execute(null);
            }
            else
            {   
                // The previous page receives ID_ArticoloAggiunto and QuantitaAggiunta, with the
                // quantity passed as a decimal.
                var paramGo = new NavigationParameters();
                paramGo.Add("ID_ArticoloAggiunto", _id_Articolo);
                paramGo.Add("QuantitaAggiunta", quantitaScelta);

                _navigationService.GoBackAsync(paramGo);   
            }
        }

        public void DoMinus()
        {
            // For example, "3" becomes "2". "1" drops to 0 and unparsable text drops to -1, and
            // both are clamped back to 1 with a shake.
            int.TryParse(Quantita, out int quantitaScelta);

            quantitaScelta = quantitaScelta - 1;

            if (quantitaScelta < 1)
            {
                quantitaScelta = 1;

                ShakeCommandQ.Execute(null);
            }

            Quantita = quantitaScelta.ToString();
        }

        public void DoPlus()
        {
            // With Disponibilita 5, for example, "4" becomes "5", while "5" would become 6 and is
            // clamped back to 5 with a shake.
            int.TryParse(Quantita, out int quantitaScelta);

            quantitaScelta = quantitaScelta + 1;

            if (quantitaScelta > Disponibilita)
            {
                quantitaScelta = Disponibilita;

                ShakeCommandQ.Execute(null);
            }

            Quantita = quantitaScelta.ToString();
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
            if (parameters.ContainsKey("Scheda"))
            {
                SchedaDaVisualizzare = (Articolo) parameters["Scheda"];

                _id_Articolo = SchedaDaVisualizzare.ID;
                Descrizione = SchedaDaVisualizzare.Descrizione;
                Colore = SchedaDaVisualizzare.Colore;
                // Prices are shown with two decimals and at least one integer digit, using the
                // current culture's decimal separator: 5 becomes 5.00 and 0.5 becomes 0.50.
                PrezzoVendita = SchedaDaVisualizzare.PrezzoVendita.ToString("##0.00");
                InOfferta = SchedaDaVisualizzare.InOfferta;
                PrezzoVenditaInOfferta = SchedaDaVisualizzare.PrezzoVenditaInOfferta.ToString("##0.00");
                FotoArticolo = SchedaDaVisualizzare.Immagine;

                ListaDaVisualizzare = (ObservableCollection<Articolo>) parameters["ListaDaVisualizzare"];
                ListaDaVisualizzareCompleta = (ObservableCollection<Articolo>) parameters["ListaDaVisualizzareCompleta"];
                
                Disponibilita = SchedaDaVisualizzare.Disponibilita;

                // An article with no stock hides the quantity controls and starts at 0; otherwise
                // the quantity starts at 1.
                if (Disponibilita > 0)
                {
                    IsVisibleQuantita = true;
                    Quantita = "1";
                }
                else
                {
                    IsVisibleQuantita = false;
                    Quantita = "0";
                }

                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;
            }
            else
            {
                // Without an article there is nothing to show, so the page closes at once.
                await _navigationService.GoBackAsync();
            }
        }
    }
}
