/*
 * Browses the customer's documents in blob storage one folder level at a time. Initialize builds
 * the customer's root prefix and opens it. ApriCartella fetches a read signature and lists the
 * level under a prefix, using "/" as the delimiter. Only when the listing succeeds does it update
 * the current folder, the shown path, the list and the back arrows. Selecting a folder reopens
 * ApriCartella on its full prefix, selecting a file opens its blob address in the system launcher,
 * and the in-list arrow trims the current prefix by one segment.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.AppCenter.Analytics;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The customer's documents in the blob store, under "Documenti/&lt;ID_Cliente&gt;/", shown a
    /// folder at a time: a folder opens, a file opens in the phone's viewer, and the back arrow goes
    /// up one folder until the top, where it leaves the page.
    /// </summary>
    public class MieiDocumentiViewModel : BindableBase, IInitialize
    {
        /// <summary>
        /// Base address of the container; SceltaEffettuata joins it with "/" and a blob's full name
        /// to build a file's address.
        /// </summary>
        const string Contenitore = "https://storage.example/barbershop";

        private INavigationService _navigationService;
        /// <summary>
        /// Root prefix of this customer, ending in "/"; the shown path and the choice of back arrow
        /// are both measured against it.
        /// </summary>
        private string _cartellaCliente;
        /// <summary>
        /// Prefix of the folder now listed. It changes only after a listing succeeds, so a failed
        /// open leaves the previous folder current.
        /// </summary>
        private string _cartellaCorrente;
        private string _currentFolderToDisplay;
        private bool _isWaiting;
        private bool _isVisibleList;
        private bool _isVisibleBack;
        /// <summary>
        /// True before the first listing, so the page can be left before anything loads.
        /// </summary>
        private bool _isVisibleBackHome = true;
        private ObservableCollection<ElementoBlob> _listaElementiDaVisualizzare;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand GoBackInList => new DelegateCommand(CartellaSuperiore);
        public DelegateCommand<ElementoBlob> SelectItemCommand => new DelegateCommand<ElementoBlob>(SceltaEffettuata);

        public string CurrentFolderToDisplay { get { return _currentFolderToDisplay; } set { SetProperty(ref _currentFolderToDisplay, value); } }
        public bool IsWaiting { get { return _isWaiting; } set { SetProperty(ref _isWaiting, value); } }
        public bool IsVisibleList { get { return _isVisibleList; } set { SetProperty(ref _isVisibleList, value); } }
        public bool IsVisibleBack { get { return _isVisibleBack; } set { SetProperty(ref _isVisibleBack, value); } }
        public bool IsVisibleBackHome { get { return _isVisibleBackHome; } set { SetProperty(ref _isVisibleBackHome, value); } }
        public ObservableCollection<ElementoBlob> ListaElementiDaVisualizzare { get { return _listaElementiDaVisualizzare; } set { SetProperty(ref _listaElementiDaVisualizzare, value); } }

        public MieiDocumentiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Example: customer 88 gives "Documenti/88/". The trailing slash keeps the listing
            // inside this folder, so names such as "Documenti/880/" do not match.
            _cartellaCliente = "Documenti/" + App.ID_Cliente.ToString() + "/";
            ApriCartella(_cartellaCliente);
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        private void CartellaSuperiore()
        {
            // LastIndexOf starts at Length - 2 to skip the trailing slash, so it finds the slash
            // before the last segment, and the cut keeps that slash.
            Analytics.TrackEvent("MieiDocumenti | CartellaSuperiore");
            // "Documenti/88/Fatture/2024/" goes up to "Documenti/88/Fatture/".
            var superiore = _cartellaCorrente.Substring(0, _cartellaCorrente.LastIndexOf('/', _cartellaCorrente.Length - 2) + 1);
            ApriCartella(superiore);
        }

        private void SceltaEffettuata(ElementoBlob elemento)
        {
            // Items come only from ApriCartella. A folder's NomeCompleto is its full prefix with
            // the trailing slash, ready to be listed.
            if (elemento.Tipo == "Cartella")
            {
                ApriCartella(elemento.NomeCompleto);
            }
            else
            {
                Analytics.TrackEvent("MieiDocumenti | ApriDocumento");
                // The full name already starts with the customer's prefix, so the address is the
                // container plus the blob's whole path.
                Launcher.OpenAsync(new Uri(Contenitore + "/" + elemento.NomeCompleto));
            }
        }

        /// <summary>
        /// Lists one level of the folder: its subfolders and files, by name.
        /// </summary>
        private async void ApriCartella(string cartella)
        {
            Analytics.TrackEvent("MieiDocumenti | ApriCartella");
            IsWaiting = true;
            // Built separately and assigned only at the end, so a failure keeps the old list on
            // screen.
            var elenco = new ObservableCollection<ElementoBlob>();
            try
            {
                // As the other pages that read the store: first its signature, in App.StorageConnection.
                await LeggiInformazioniMancanti.ChiediSAS("R");
                // No credential object is passed; access rests on the signature carried in the
                // address.
                var container = new BlobContainerClient(new Uri(App.StorageConnection), null);
                // With "/" as delimiter, only one level comes back: the blobs directly inside, and
                // each deeper path folded into a single prefix item.
                await foreach (BlobHierarchyItem item in container.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, "/", cartella, default))
                {
                    // Example: inside "Documenti/88/", the prefix "Documenti/88/Fatture/" gets the
                    // Nome "Fatture" once the folder and the trailing slash are cut.
                    var nomeCompleto = item.IsPrefix ? item.Prefix : item.Blob.Name;
                    elenco.Add(new ElementoBlob
                    {
                        Tipo = item.IsPrefix ? "Cartella" : "Documento",
                        Nome = nomeCompleto.Substring(cartella.Length).TrimEnd('/'),
                        NomeCompleto = nomeCompleto,
                        ImageFolder = item.IsPrefix ? "resource://ObneLin.Resources.folder.svg" : "resource://ObneLin.Resources.document.svg"
                    });
                }
            }
            catch (Exception)
            {
                Analytics.TrackEvent("MieiDocumenti | ApriCartella | KO");
                IsWaiting = false;
                // The alert comes after the spinner is off; the method then returns without
                // touching the current folder or the list.
                await Application.Current.MainPage.DisplayAlert(AppResources.Documenti, AppResources.ElencoPosizioniMsg, AppResources.AlertOK);
                return;
            }
            _cartellaCorrente = cartella;
            // Example: root "Documenti/88/" with folder "Documenti/88/Fatture/" shows "/Fatture/";
            // the root itself shows "/".
            CurrentFolderToDisplay = "/" + cartella.Substring(_cartellaCliente.Length);
            ListaElementiDaVisualizzare = elenco;
            // Exactly one back arrow is visible: the in-list one below the root, the page one at
            // the root.
            IsVisibleBack = cartella != _cartellaCliente;
            IsVisibleBackHome = !IsVisibleBack;
            IsWaiting = false;
            IsVisibleList = true;
        }
    }
}
