/*
 * Shows the details of one service and the photos stored for it. InitializeAsync copies the fields
 * of the Prestazione passed under "Scheda" into bindable properties. It then shows the platform
 * loader, asks LeggiInformazioniMancanti for read access, checks numbered blob names in the
 * storage container one by one and adds a PrestazioneFoto for each blob that exists.
 * IsVisibleListaFoto ends true only when at least one photo was found, and the loader is hidden at
 * the end.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using ObneLin.Helpers;
using ObneLin.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class DettaglioPrestazioneViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        private INavigationService _navigationService;
        private bool _isWaiting;
        private bool _isVisibleListaFoto;
        private string _descrizione;
        private string _descrizionelunga;
        /// <summary>
        /// Set from the passed Prestazione's ID and used as the numeric prefix of every photo blob
        /// name.
        /// </summary>
        private int _id_Prestazione;
        private int _nMinuti;
        private int _id_ImmagineScelta;
        private decimal _prezzo;
        /// <summary>
        /// Photos found in storage, in index order; the constructor creates it empty.
        /// </summary>
        private ObservableCollection<PrestazioneFoto> _listaFoto;
        private Models.Prestazione SchedaDaVisualizzare;
        Xamarin.Forms.ImageSource _imageSourceImmagine;


        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public bool IsVisibleListaFoto
        {
            get { return _isVisibleListaFoto; }
            set { SetProperty(ref _isVisibleListaFoto, value); }
        }

        public ObservableCollection<PrestazioneFoto> ListaFoto
        {
            get { return _listaFoto; }
            set { SetProperty(ref _listaFoto, value); }
        }
        public string DescrizioneLunga
        {
            get { return _descrizionelunga; }
            set { SetProperty(ref _descrizionelunga, value); }
        }
        public Xamarin.Forms.ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set { SetProperty(ref _imageSourceImmagine, value); }
        }
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }
        public decimal Prezzo
        {
            get { return _prezzo; }
            set { SetProperty(ref _prezzo, value); }
        }
        public int NMinuti
        {
            get { return _nMinuti; }
            set { SetProperty(ref _nMinuti, value); }
        }
        public string Descrizione
        {
            get { return _descrizione; }
            set { SetProperty(ref _descrizione, value); }
        }
        public DettaglioPrestazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ListaFoto = new ObservableCollection<PrestazioneFoto>();
        }
        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }
        /// <summary>
        /// Prism calls this when the page is built. The detail fields are filled only when the
        /// parameters carry a value under "Scheda", and the cast throws if that value is not a
        /// Prestazione.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("DettaglioPrestazione");
                SchedaDaVisualizzare = (Prestazione)parameters["Scheda"];
                _id_Prestazione = SchedaDaVisualizzare.ID;
                Descrizione = SchedaDaVisualizzare.Descrizione;
                Prezzo = SchedaDaVisualizzare.Prezzo;
                NMinuti = SchedaDaVisualizzare.NMinuti;


                Immagine = SchedaDaVisualizzare.Immagine;
                _id_ImmagineScelta = SchedaDaVisualizzare.ID_Immagine;
                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;
            }
            else
            {
                await _navigationService.GoBackAsync();
            }

            Show("un attimo...");
            try
            {
            await Task.Delay(200);
            // Read access is requested with "R". The photo search below runs only if
            // App.StorageConnection is non-empty afterwards; otherwise the list stays empty and is
            // hidden.
            await LeggiInformazioniMancanti.ChiediSAS("R");
            

            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                BlobContainerClient container;
                container = new BlobContainerClient(new Uri(App.StorageConnection), null);
                string nomefoto = "";
                // Checks indexes 0 to NMaxFotoPrestazione - 1 in order, with one storage round
                // trip each. A gap does not stop the loop, so photos 00 and 02 are both found even
                // when 01 is missing.
                for (int i = 0; i < App.NMaxFotoPrestazione; i++)
                {
                    var tempo = new PrestazioneFoto();
                    // Asked again on every pass; it chooses between a per-barber folder and a flat
                    // name.
                    if (await LeggiInformazioniMancanti.LeggiBlobPerGuid())
                    {
                        // For service 7 and index 3 this gives "<GUID_Barbiere>/7-Foto-03.jpg";
                        // the "00" format pads indexes below 10 to two digits.
                        nomefoto = App.GUID_Barbiere + "/" + _id_Prestazione.ToString() + "-" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    else
                    {
                        nomefoto = _id_Prestazione.ToString() + "-" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    // A storage error here is not caught inside the loop. It ends the search and
                    // reaches the catch below, which hides the loader and rethrows.
                    var tempoFoto = await container.GetBlobClient(nomefoto).ExistsAsync();
                    if (tempoFoto)
                    {
                       
                        // The shown URL is a fixed prefix plus the same blob name that was
                        // checked, not the container URI.
                        tempo.PhotoImageSource = new Uri("https://storage.example/barbershop/" + nomefoto);
                        ListaFoto.Add(tempo);
                    }

                }
            }
            // Every branch calls Hide. An exception thrown before this point also hides the
            // loader.
            if (ListaFoto != null)
            {
                if (ListaFoto.Count > 0)
                {
                    IsVisibleListaFoto = true;
                   

                    Hide();
                }
                else
                {
                    IsVisibleListaFoto = false;
                    
                    Hide();
                }
            }
            else
            {
                IsVisibleListaFoto = false;
                
                Hide();
            }
            }
            catch
            {
                Hide();
                throw;
            }
        }

        /// <summary>
        /// Show and Hide both look up the platform loader through DependencyService on each call.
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
