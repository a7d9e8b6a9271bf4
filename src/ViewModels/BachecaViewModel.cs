/*
 * Shows the salon's notice board. On initialization it raises IsWaiting, asks the backend function
 * LeggiBarbiereBacheca for the HTML of the salon in App.ID_Barbiere, wraps the text in an
 * HtmlWebViewSource for the page's web view, and clears the flag; BackCommand returns to the
 * previous page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using ObneLin.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// La bacheca del salone: il testo HTML che il salone pubblica per i suoi clienti.
    /// </summary>
    public class BachecaViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private HtmlWebViewSource _testoHtmlWebViewSource;
        public HtmlWebViewSource TestoHtmlWebViewSource
        {
            get { return _testoHtmlWebViewSource; }
            set { SetProperty(ref _testoHtmlWebViewSource, value); }
        }

        private bool _iswaiting;
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public BachecaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Initialize returns void, so it is not awaited: the page appears with IsWaiting true, and
        /// the source is set only once the read finishes.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            IsWaiting = true;
            TestoHtmlWebViewSource = new HtmlWebViewSource { Html = await LeggiBacheca() };
            IsWaiting = false;
        }

        /// <summary>
        /// Il testo della bacheca del salone; "" se non è stato possibile leggerlo.
        /// </summary>
        private async Task<string> LeggiBacheca()
        {
            Analytics.TrackEvent("Bacheca | LeggiBacheca");
            var dati = new Dictionary<string, string> { { "id", App.ID_Barbiere.ToString() } };
            // A null answer becomes "", so the web view gets an empty page instead of a null Html.
            return await LeggiInformazioniMancanti.ChiamaFunzione("LeggiBarbiereBacheca", dati) ?? "";
        }
    }
}
