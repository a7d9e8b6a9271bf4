using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObneLin.Helpers;
using ObneLin.Models;
using ObneLin.Resources;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The constructor and navigation of FirstPage, and what its commands do. This app registers
    /// its customers by mobile number, so that section starts visible, with the Italian prefix.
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
            // Facebook, Google and Apple all sign in through the web authenticator.
            IsVisibleGoogleAuth = true;
            IsVisibleAppleLogin = true;

            ListaPrefissi = new ObservableCollection<Prefisso>(new[]
            {
                "Italia|+39", "San Marino|+378", "Svizzera|+41", "Francia|+33", "Germania|+49", "Austria|+43",
                "Spagna|+34", "Portogallo|+351", "Regno Unito|+44", "Belgio|+32", "Paesi Bassi|+31", "Slovenia|+386",
                "Croazia|+385", "Albania|+355", "Romania|+40", "Polonia|+48", "Grecia|+30", "Marocco|+212", "Stati Uniti|+1"
            }.Select(p => new Prefisso { Nazione = p.Split('|')[0], Valore = p.Split('|')[1] }));
            ShowDialogPrefissiCommand = new DelegateCommand<Prefisso>(async p =>
                await _navigationService.NavigateAsync("DialogPrefissi", new NavigationParameters { { "ListaPrefissi", ListaPrefissi } }));

            // The register button is enabled only while both required consents are given.
            PropertyChanged += (s, e) => IsEnableBtnRegistra = CondizioniGenerali && Privacy;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// The prefix chosen in DialogPrefissi comes back here; a customer saved for another salon
        /// arrives with refresh.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("prefissoncellulare"))
            {
                PrefissoScelto = parameters.GetValue<string>("prefissoncellulare");
            }
            if (parameters.GetValue<bool>("refresh"))
            {
                DoRefresh();
            }
        }

        /// <summary>
        /// Reads this salon for the saved account: an account that is already its customer enters
        /// with that customer's ids.
        /// </summary>
        async void DoRefresh()
        {
            var barbiere = (await LeggiInformazioniMancanti.LeggiElencoBarbieri()).FirstOrDefault();
            IsWaiting = false;
            if (barbiere != null && barbiere.Registrato)
            {
                await Entrato(new Dictionary<string, string>
                {
                    { "ID_Cliente", barbiere.ID_Cliente.ToString() },
                    { "ID_Barbiere", barbiere.ID.ToString() },
                    { "GUID_Barbiere", barbiere.GUID },
                    { "NomeBarbiere", barbiere.Descrizione },
                    { "BarbiereIndirizzo", barbiere.Indirizzo }
                });
            }
        }

        void AttivaRegistrazioneConCellulare()
        {
            IsVisibleRegistrazioneConCellulare = true;
        }

        void DoLoginFacebook() => AccediConProvider("Facebook");

        void DoLoginGoogle() => AccediConProvider("Google");

        void DoLoginApple() => AccediConProvider("Apple");

        /// <summary>
        /// Signs in on the provider's page; the backend logs in the account with the e-mail it
        /// hands back, or registers it with its name. Closing the page does nothing.
        /// </summary>
        async void AccediConProvider(string provider)
        {
            WebAuthenticatorResult account;
            try
            {
                account = await WebAuthenticator.AuthenticateAsync(new Uri(new Uri(authenticationUrl), provider), new Uri("obnelin://"));
            }
            catch (TaskCanceledException)
            {
                return;
            }

            emailDaAltroProvider = account.Get("email");
            if (await Accedi("EntraClienteConProvider", new Dictionary<string, string> { { "provider", provider }, { "email", emailDaAltroProvider }, { "nome", account.Get("name") }, { "marketing", Marketing.ToString() } }) == "KO")
            {
                await Application.Current.MainPage.DisplayAlert(provider, AppResources.MsgValidazioneEmail, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Logs in with number and password; a wrong pair is said and the page stays.
        /// </summary>
        async void Entra()
        {
            if (!await CellulareValido(AppResources.Attenzione))
            {
                return;
            }
            if (string.IsNullOrEmpty(Password))
            {
                ShakeCommandP.Execute(null);
                return;
            }

            if (await Accedi("EntraCliente", new Dictionary<string, string> { { "prefissoncellulare", PrefissoScelto }, { "ncellulare", NCellulare }, { "password", Password } }) == "KO")
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Attenzione, AppResources.PasswordErrata, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Registers surname, name and number (the button is enabled only with the required
        /// consents). The backend sends the password by SMS; a number already registered gets its
        /// password that way and logs in with it.
        /// </summary>
        async void Registra()
        {
            if (string.IsNullOrWhiteSpace(Cognome))
            {
                ShakeCommandCognome.Execute(null);
                return;
            }
            if (string.IsNullOrWhiteSpace(Nome))
            {
                ShakeCommandNome.Execute(null);
                return;
            }
            if (!await CellulareValido(AppResources.Registra))
            {
                return;
            }

            if (await Accedi("RegistraCliente", new Dictionary<string, string> { { "cognome", Cognome }, { "nome", Nome }, { "prefissoncellulare", PrefissoScelto }, { "ncellulare", NCellulare }, { "marketing", Marketing.ToString() } }) == "GiaRegistrato")
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Registra, AppResources.PasswordInviataTramiteSms, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// In an app tied to one salon the list holds that salon only, so its price list opens, to
        /// be browsed before registering.
        /// </summary>
        async void GoElencoBarbieri()
        {
            var barbiere = (await LeggiInformazioniMancanti.LeggiElencoBarbieri()).FirstOrDefault();
            if (barbiere == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.InternetNecessarioPerInformazioni, AppResources.AlertOK);
                return;
            }

            await _navigationService.NavigateAsync("ListinoPrestazioni", new NavigationParameters
            {
                { "_sonoInFirstPage", true },
                { "id_barbiere", barbiere.ID },
                { "id_cliente", barbiere.ID_Cliente },
                { "nomebarbiere", barbiere.Descrizione }
            });
        }

        void GoCondizioniGenerali()
        {
            Browser.OpenAsync("https://www.salonapp.example/condizioni-generali");
        }

        void GoPrivacy()
        {
            Browser.OpenAsync("https://www.salonapp.example/privacy");
        }

        // Face/Touch ID: its section (IsVisibleTouchFaceID) is never shown, so nothing calls it.
        void GoID() { }

        #region Accesso

        /// <summary>
        /// The number checks of RecuperoPassword: present, at least 9 digits, digits only. A failed
        /// check shows its alert and shakes the number.
        /// </summary>
        async Task<bool> CellulareValido(string titolo)
        {
            string messaggio = string.IsNullOrEmpty(NCellulare) ? AppResources.AlertMsgCellularePresente
                : NCellulare.Length < 9 ? AppResources.AlertMsgCifreCellulare
                : !NCellulare.All(char.IsDigit) ? AppResources.AlertMsgSoloCifreCellulare : null;
            if (messaggio == null)
            {
                return true;
            }

            await Application.Current.MainPage.DisplayAlert(titolo, messaggio, AppResources.AlertOK);
            ShakeCommandC.Execute(null);
            return false;
        }

        /// <summary>
        /// Calls a login or registration function of the backend. Its answer is the customer's
        /// identity (JSON), and the customer enters; any other answer is returned to the caller.
        /// </summary>
        async Task<string> Accedi(string funzione, Dictionary<string, string> dati)
        {
            if (!NetworkCheck.IsInternet())
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                return "";
            }

            dati.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString());
            string risposta = await LeggiInformazioniMancanti.ChiamaFunzione(funzione, dati) ?? "";
            if (risposta.StartsWith("{"))
            {
                await Entrato(JsonConvert.DeserializeObject<Dictionary<string, string>>(risposta));
            }
            return risposta;
        }

        /// <summary>
        /// Saves the customer's ids where the start reads them, sends the push token for the
        /// account and opens MainPage.
        /// </summary>
        async Task Entrato(Dictionary<string, string> dati)
        {
            await ScriviLeggiDatiLocali.ScriviDatiCliente(dati);
            App.AddDeviceUser(App.TokenFCM);
            await _navigationService.NavigateAsync("/MainPage");
        }

        #endregion
    }
}
