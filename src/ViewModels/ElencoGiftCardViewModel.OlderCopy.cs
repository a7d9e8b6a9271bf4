/*
 * Gives a gift card list page a fixed list of two cards when it is initialized, and opens a detail
 * page for the card the user taps. The constructor wires the tap command and subscribes to an
 * app-wide message that sends the user back to the client settings page. Initialize fills
 * ListaGiftCard. The tap command either shows an offline notice or navigates to DettaglioGiftCard
 * with the card's image address.
 */
using ObneLin.Essentials.Mutua;
using ObneLin.Extensions;
using ObneLin.Models;
using ObneLin.Models.Exceptions;
using ObneLin.Services.Models;
using ObneLin.Services.PopupServices;
using ObneLin.Services.Rest;
using ObneLin.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public class ElencoGiftCardViewModel : BaseViewModel
    {
        public AbbonamentiGiftCardCliente ListaGiftCard { get; set; }

        public DelegateCommand<object> SelezionaCartaRegaloDaModificareCommand { get; set; }

        IRestService _restService;

        public ElencoGiftCardViewModel(IRestService restService)
        {
            _restService = restService;

            SelezionaCartaRegaloDaModificareCommand = new DelegateCommand<object>(SelezionaCartaRegaloDaModifica);

            // Each instance subscribes with itself as the subscriber, so a RitornaAlleImpostazioni
            // message sent by App triggers the navigation back to settings.
            MessagingCenter.Subscribe<App>(this, "RitornaAlleImpostazioni", (sender) =>
            {
                TornaAllePrecedenti();
            });


        }

        private async void TornaAllePrecedenti()
        {
            // Each ../ drops one page from the navigation stack before ImpostazioniCliente is
            // pushed, so two pages are removed.
            await NavigationService.NavigateAsync("../../ImpostazioniCliente");
        }


        public AbbonamentiGiftCardCliente ListaGiftCardTest { get; set; }

        public override void Initialize(INavigationParameters parameters)
        {
            // Both cards are rebuilt on every call: the first has 0 of 50 consumed, the second 30
            // of 70.
            ListaGiftCardTest = new AbbonamentiGiftCardCliente();
            ListaGiftCardTest.ListaGiftCard = new List<AbbonamentiGiftCard>();

            AbbonamentiGiftCard AbbonamentoAttuale1 = new AbbonamentiGiftCard()
            {
                Id = 16,
                CodiceCarta = "123412",
                immagine = "https://booking.example/gift-cards/Gray.svg",
                ImportoConsumato = 0,
                ImportoTotale = 50
            };

            AbbonamentiGiftCard AbbonamentoAttuale2 = new AbbonamentiGiftCard()
            {
                Id = 17,
                CodiceCarta = "981239",
                immagine = "https://booking.example/gift-cards/Gold.svg",
                ImportoConsumato = 30,
                ImportoTotale = 70
            };

            ListaGiftCardTest.ListaGiftCard.Add(AbbonamentoAttuale1);
            ListaGiftCardTest.ListaGiftCard.Add(AbbonamentoAttuale2);

            // The bound property and ListaGiftCardTest refer to the same object, so a change made
            // through either one shows in both.
            ListaGiftCard = ListaGiftCardTest;


            base.Initialize(parameters);
        }

        /// <summary>
        /// The command parameter must be an AbbonamentiGiftCard, or the cast in the else branch
        /// throws.
        /// </summary>
        private async void SelezionaCartaRegaloDaModifica(Object carta)
        {
            // Preferences.Get returns true when PrimoAccesso was never stored. So with no
            // connection on a first access, the alert is shown, the page is left and the
            // navigation bar is closed. In every other case the detail opens, even offline.
            if (!IsConnected && Preferences.Get(Mutua.PrimoAccesso, true))
            {
                await UserDialogs.AlertAsync("Per visualizzare i prezzi è necessario connettersi a internet.", "Connessione a internet assente!", "Ok");
                await NavigationService.GoBackAsync();
                DependencyService.Get<IOfflineService>().CloseNavigationBar();
            }
            else InizializzaDettaglioCartaRegalo((AbbonamentiGiftCard)carta);

            
        }


        private async Task InizializzaDettaglioCartaRegalo(AbbonamentiGiftCard carta)
        {
            InizializzaSpinner();

            // The detail page receives the card's image address under the key imageBinary, and the
            // spinner is closed only after the navigation completes.
            await NavigationService.NavigateAsync(nameof(DettaglioGiftCard), new NavigationParameters { { "imageBinary", carta.immagine } });

            CloseSpinner();
        }
    }
}
