using Prism.Navigation;
using Prism.Services.Dialogs;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The constructor and navigation of FirstPage. This app registers its customers by mobile
    /// number, so that section starts visible, with the Italian prefix.
    /// </summary>
    public partial class FirstPageViewModel
    {
        public FirstPageViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;

            PrefissoScelto = "+39";
            IsVisibleRegistrazioneConCellulare = true;
            IsVisibleRegistrazioneConCellularePersonalizzata = true;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        // Login, registration and the salon list come with the next issue (FirstPage's jobs);
        // until then their commands do nothing.
        void DoRefresh() { }
        void AttivaRegistrazioneConCellulare() { }
        void DoLoginFacebook() { }
        void DoLoginGoogle() { }
        void DoLoginApple() { }
        void Entra() { }
        void RecuperaPassword() { }
        void GoID() { }
        void GoCondizioniGenerali() { }
        void GoPrivacy() { }
        void Registra() { }
        void GoElencoBarbieri() { }
    }
}
