using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 3: getting in from FirstPage (register, log in, recover the password, social sign-in, the salon).</summary>
    public class AccessoTests
    {
        // FirstPage's elements, as `show` numbers them.
        const string Cognome = "1", Nome = "2", Prefisso = "3", Cellulare = "5", Condizioni = "6", Privacy = "8",
            Registrati = "12", Password = "13", Entra = "14", RecuperaPassword = "15";

        static Session Avvia()
        {
            var s = new Session();
            s.Start();
            Assert.StartsWith("FirstPage", s.Run("show"));
            return s;
        }

        [Fact]
        public void RegisterWithChosenPrefixSavesIdsAndNextStartSkipsFirstPage()
        {
            using var s = Avvia();
            s.Run("tap " + Prefisso);
            s.Run("show");
            s.Run("type 3 sviz");
            Assert.Contains("CollectionView: 1 items", s.Run("show"));
            s.Run("tap 6");
            Assert.Contains("Frame: +41", s.Run("show"));
            s.Run($"type {Cognome} Bianchi");
            s.Run($"type {Nome} Luca");
            s.Run($"type {Cellulare} 791234567");
            s.Run("toggle " + Condizioni);
            s.Run("toggle " + Privacy);
            s.Run("tap " + Registrati);

            var account = s.Server.State.ClientiNeutri.Single(c => c.NCellulare == "791234567");
            Assert.Equal("+41", account.Prefisso);
            Assert.Contains(s.Server.State.Posta, m => m.A == "+41791234567" && m.Testo.Contains(account.Password));
            var cliente = s.Server.State.Clienti.Single(c => c.ID_ClienteNeutro == account.ID);
            Assert.Equal(("Bianchi", "Luca", 2706), (cliente.Cognome, cliente.Nome, cliente.ID_Barbiere));
            Assert.Equal(cliente.ID, Preferences.Get("ID_Cliente", 0));
            Assert.Equal(account.GUID, Preferences.Get("GUID_ClienteNeutro", ""));

            s.Phone.Start(s.DataFolder);
            Assert.DoesNotContain("FirstPage", s.Run("show"));
        }

        [Fact]
        public void RegisteringAKnownNumberSendsItsPasswordBySms()
        {
            using var s = Avvia();
            s.Run($"type {Cognome} Rossi");
            s.Run($"type {Nome} Mario");
            s.Run($"type {Cellulare} 3331234567");
            s.Run("toggle " + Condizioni);
            s.Run("toggle " + Privacy);
            Assert.Contains("[alert] Registrati: Per rientrare userai la password inviata tramite SMS.", s.Run("tap " + Registrati));
            Assert.Contains(s.Server.State.Posta, m => m.A == "+393331234567" && m.Testo.Contains("mario123"));
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
        }

        [Fact]
        public void RegistrationRefusesMissingConsentNameAndBadNumbers()
        {
            using var s = Avvia();
            s.Run("toggle " + Condizioni);
            Assert.Contains("[error] Button is disabled", s.Run("tap " + Registrati));
            s.Run("toggle " + Privacy);
            Assert.DoesNotContain("[alert]", s.Run("tap " + Registrati));
            s.Run($"type {Cognome} Bianchi");
            s.Run($"type {Nome} Luca");
            Assert.Contains("[alert] Registrati: Devi inserire il tuo numero di cellulare", s.Run("tap " + Registrati));
            s.Run("answer OK");
            s.Run($"type {Cellulare} 33345");
            Assert.Contains("almeno 9 cifre", s.Run("tap " + Registrati));
            s.Run("answer OK");
            s.Run($"type {Cellulare} 33345678a9");
            Assert.Contains("solo cifre", s.Run("tap " + Registrati));
            s.Run("answer OK");
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
        }

        [Fact]
        public void LoginWithWrongThenRightPassword()
        {
            using var s = Avvia();
            s.Run($"type {Cellulare} 3331234567");
            s.Run($"type {Password} mario12");
            Assert.Contains("[alert] Attenzione: Numero di cellulare o password errati.", s.Run("tap " + Entra));
            s.Run("answer OK");
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
            s.Run($"type {Password} mario123");
            s.Run("tap " + Entra);
            Assert.Equal((88, 1, 2706), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_ClienteNeutro", 0), Preferences.Get("ID_Barbiere", 0)));
            Assert.Equal("+393331234567", Preferences.Get("NCellulare", ""));
            Assert.Contains(Preferences.Get("TokenFCM", ""), s.Server.State.ClienteNeutro(1).DeviceTokens);
        }

        [Fact]
        public void LoginOfflineSaysSo()
        {
            using var s = Avvia();
            s.Run($"type {Cellulare} 3331234567");
            s.Run($"type {Password} mario123");
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Contains("[alert] Internet: Connessione a internet assente", s.Run("tap " + Entra));
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void RecoverPasswordMailsItToTheAccountsAddress()
        {
            using var s = Avvia();
            s.Run($"type {Cellulare} 3331234567");
            Assert.Contains("[prompt] Recupero password cliente", s.Run("tap " + RecuperaPassword));
            Assert.Contains("[alert] Recupera password: L'indirizzo email non è valido.", s.Run("answer mario"));
            s.Run("answer OK");
            s.Run("tap " + RecuperaPassword);
            Assert.Contains("[alert] anna.verdi@mail.exampl: Questo indirizzo email non risulta registrato.", s.Run("answer anna.verdi@mail.exampl"));
            s.Run("answer OK");
            s.Run("tap " + RecuperaPassword);
            Assert.Contains("Ti abbiamo inviato la password", s.Run("answer mario.rossi@mail.example"));
            Assert.Contains(s.Server.State.Posta, m => m.A == "mario.rossi@mail.example" && m.Testo.Contains("mario123"));
        }

        [Fact]
        public void RecoveryRefusesNoNumberAnotherAccountsMailAndAFourthRequest()
        {
            using var s = Avvia();
            Assert.Contains("[alert] Recupera password: Devi inserire il tuo numero di cellulare", s.Run("tap " + RecuperaPassword));
            s.Run("answer OK");
            s.Run($"type {Cellulare} 3331234567");
            s.Run("tap " + RecuperaPassword);
            Assert.Contains("non risulta valido o registrato", s.Run("answer anna.verdi@mail.example"));
            s.Run("answer OK");
            s.Run("tap " + RecuperaPassword);
            s.Run("answer cancel");
            s.Run("tap " + RecuperaPassword);
            s.Run("answer cancel");
            Assert.Contains("numero massimo di richieste", s.Run("tap " + RecuperaPassword));
            Assert.Contains("[email] to help@support.example", s.Run("answer Sì"));
        }

        [Fact]
        public void SocialSignInRegistersANewAccountAndCancelDoesNothing()
        {
            using var s = Avvia();
            Assert.Contains("[sign-in] https://auth.example/mobileauth/Facebook", s.Run("tap Entra con Facebook"));
            s.Run("answer cancel");
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
            Assert.Contains("[sign-in] https://auth.example/mobileauth/Apple", s.Run("tap Entra con Apple"));
            s.Run("answer giulia.neri@mail.example Giulia Neri");

            var account = s.Server.State.ClientiNeutri.Single(c => c.Email == "giulia.neri@mail.example");
            var cliente = s.Server.State.Clienti.Single(c => c.ID_ClienteNeutro == account.ID && c.ID_Barbiere == 2706);
            Assert.Equal(("Giulia", "Neri"), (cliente.Nome, cliente.Cognome));
            Assert.Equal((cliente.ID, account.ID), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_ClienteNeutro", 0)));
        }

        [Fact]
        public void SocialSignInOfAKnownMailEntersItsAccount()
        {
            using var s = Avvia();
            s.Run("tap Entra con Google");
            s.Run("answer ANNA.VERDI@mail.example Anna Verdi");
            Assert.Equal((89, 2), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_ClienteNeutro", 0)));
        }

        [Fact]
        public void SalonButtonOpensItsPriceList()
        {
            using var s = Avvia();
            s.Run("tap Elenco barbieri");
            Assert.StartsWith("ListinoPrestazioni", s.Run("show"));
        }

        [Fact]
        public void SavedCustomerOfAnotherSalonWhoseAccountIsOursEntersHere()
        {
            using var s = new Session();
            s.SaveCustomer(77, 1, 1234);
            s.Start();
            Assert.Equal((88, 2706), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_Barbiere", 0)));
            Assert.Equal("5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706", Preferences.Get("GUID_Barbiere", ""));
        }
    }
}
