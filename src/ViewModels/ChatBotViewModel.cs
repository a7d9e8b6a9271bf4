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
    /// Il chat bot del salone: la pagina HTML che lo ospita, letta dal backend.
    /// </summary>
    public class ChatBotViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private WebViewSource _htmlSource;
        public WebViewSource HtmlSource
        {
            get { return _htmlSource; }
            set { SetProperty(ref _htmlSource, value); }
        }

        public ChatBotViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public async void Initialize(INavigationParameters parameters)
        {
            HtmlSource = new HtmlWebViewSource { Html = await LeggiChatBot() };
        }

        /// <summary>
        /// La pagina del chat bot del salone; "" se non è stato possibile leggerla.
        /// </summary>
        private async Task<string> LeggiChatBot()
        {
            Analytics.TrackEvent("ChatBot | LeggiChatBot");
            var dati = new Dictionary<string, string> { { "id", App.ID_Barbiere.ToString() } };
            return await LeggiInformazioniMancanti.ChiamaFunzione("LeggiBarbiereChatBot", dati) ?? "";
        }
    }
}
