/*
 * Builds a gallery of the current barber's photos from blob storage. Initialize shows the loader
 * and asks LeggiInformazioniMancanti for read access. If App.StorageConnection is then set, it
 * creates a fresh ListaFoto, checks numbered blob names and adds a PrestazioneFoto for each one
 * that exists. IsVisibleListaFoto is set from the result and the loader is hidden at the end.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using ObneLin.Helpers;
using ObneLin.Models;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class GalleriaViewModel : ChildBaseViewModel, IInitialize, ILoaderInterface
    {
        private INavigationService _navigationService;
        private ObservableCollection<PrestazioneFoto> _listaFoto;
        private bool _isVisibleListaFoto;
        FFImageLoading.Work.ImageSource _imageSourceImmagine;
        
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
        public FFImageLoading.Work.ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set { SetProperty(ref _imageSourceImmagine, value); }
        }
        public GalleriaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        /// <summary>
        /// Declared async void to match IInitialize, so the caller gets control back at the first
        /// await and the list is filled afterwards.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            Show("un attimo...");
            await Task.Delay(200);
            await LeggiInformazioniMancanti.ChiediSAS("R");
           

            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                BlobContainerClient container;
                container = new BlobContainerClient(new Uri(App.StorageConnection), null);
                // Each run replaces the collection, so photos do not pile up across calls. If the
                // connection is empty this line is skipped and ListaFoto keeps its previous value,
                // which is null on the first run.
                ListaFoto = new ObservableCollection<PrestazioneFoto>();
                string nomefoto = "";
                for (int i = 0; i < App.NMaxFotoGalleria; i++)
                {
                    var tempo = new PrestazioneFoto();
                    if (await LeggiInformazioniMancanti.LeggiBlobPerGuid())
                    {
                        // The names carry no service id. Index 3 gives
                        // "<GUID_Barbiere>/Foto-03.jpg", or "<GUID_Barbiere>-Foto-03.jpg" when the
                        // folder form is not used.
                        nomefoto = App.GUID_Barbiere + "/" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    else
                    {
                        nomefoto = App.GUID_Barbiere + "-" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    bool tempoFoto = false;
                    // A failed existence check counts as a missing photo, so a storage error skips
                    // only that index and the loop goes on.
                    try
                    {
                        tempoFoto = await container.GetBlobClient(nomefoto).ExistsAsync();
                    }
                    catch (Exception)
                    {
                        tempoFoto = false;
                    }
                    if (tempoFoto)
                    {
                        tempo.PhotoImageSource = new Uri("https://storage.example/barbershop/" + nomefoto);
                        ListaFoto.Add(tempo);
                    }

                }
            }

            // ListaFoto can be null here when the storage connection was empty on the first run.
            if (ListaFoto != null)
            {
                if (ListaFoto.Count > 0)
                {
                    IsVisibleListaFoto = true;
                }
                else
                {
                    IsVisibleListaFoto = false;
                }
            }
            else
            {
                IsVisibleListaFoto = false;
            }
            Hide();
        }
        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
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
