using ObneLin.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// Contiene i dati per gestire attiva notifiche
    /// </summary>
    public class PopUpAttivaNotificheViewModel : BindableBase, INavigationAware, ILoaderInterface
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Comando per la navigazione alle impostazioni dell'app senza verificare lo stato
        /// </summary>
        public DelegateCommand VaiAImpostazioniCommand => new DelegateCommand(VaiAImpostazioni);

        /// <summary>
        /// Comando per la navigazione verso la pagina principale
        /// </summary>
        public DelegateCommand UsaSenzaNotificheCommand => new DelegateCommand(UsaSenzaNotifiche);

        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="PopUpAttivaNotificheViewModel"/>
        /// </summary>
        /// <param name="navigationService"></param>
        public PopUpAttivaNotificheViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Esecuzione al termine della Navigazione.
        /// </summary>
        /// <param name="parameters">I parametri <see cref="INavigationParameters"/>.</param>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Apertura impostazioni personalizzate del dispositivo
        /// </summary>
        private void VaiAImpostazioni()
        {
            // The flag is set before the settings page opens, so it is already true while the app
            // is in the background.
            App.SonoUscitoPerAndareInSettings = true;
            // Opens this app's page in the system settings.
            AppInfo.ShowSettingsUI();
        }

        /// <summary>
        /// ChiudePop-Up e continuo nella MainPage
        /// </summary>
        public void UsaSenzaNotifiche()
        {
            // The flag is set before navigating, so it is already true when MainPage is created.
            App.ContinueWithoutNotification = true;
            // The leading "/" makes this an absolute navigation that replaces the stack, so this
            // popup cannot be returned to with back.
            _navigationService.NavigateAsync("/MainPage");
        }

        public void Show(string title = "un attimo...")
        {
        }

        public void Hide()
        {
        }
    }
}
