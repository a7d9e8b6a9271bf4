/*
 * Tests getting in from FirstPage, driving a Session by element number: registration and its
 * checks, log-in and its failures, password recovery and its request limit, social sign-in, and a
 * saved customer being moved to this salon. Each test reads its results from the Server's State
 * and from Preferences, where the app keeps the ids it logs in with. The known customer, reached
 * with 3331234567 and mario123, is customer 88 on account 1 of salon 2706.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Getting in from FirstPage (register, log in, recover the password, social sign-in).</summary>
    public sealed class AccessoTests : IDisposable
    {
        // FirstPage's elements, as `show` numbers them.
        const string Cognome = "1", Nome = "2", Prefisso = "3", Cellulare = "5", Condizioni = "6", Privacy = "8",
            Registrati = "12", Password = "13", Entra = "14", RecuperaPassword = "15";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own Session, which
        /// Dispose ends.
        /// </summary>
        readonly Session S = new Session();

        public void Dispose() => S.Dispose();

        [Fact]
        public void RegisterWithChosenPrefixSavesIdsAndNextStartSkipsFirstPage()
        {
            S.Start();
            S.Wait("FirstPage");
            // Opens the prefix picker; typing sviz narrows it to one country, and tapping that row
            // leaves +41 on FirstPage.
            S.Run("tap " + Prefisso);
            S.Run("show");
            S.Run("type 3 sviz");
            Assert.Contains("CollectionView: 1 items", S.Run("show"));
            S.Run("tap 6");
            Assert.Contains("Frame: +41", S.Run("show"));
            S.Run($"type {Cognome} Bianchi");
            S.Run($"type {Nome} Luca");
            S.Run($"type {Cellulare} 791234567");
            S.Run("toggle " + Condizioni);
            S.Run("toggle " + Privacy);
            S.Run("tap " + Registrati);
            S.Wait("Label: Ciao");

            // The new account keeps the chosen prefix apart from the number, and its customer
            // belongs to salon 2706.
            var account = S.Server.State.ClientiNeutri.Single(c => c.NCellulare == "791234567");
            Assert.Equal("+41", account.Prefisso);
            var cliente = S.Server.State.Clienti.Single(c => c.ID_ClienteNeutro == account.ID);
            Assert.Equal(("Bianchi", "Luca", 2706), (cliente.Cognome, cliente.Nome, cliente.ID_Barbiere));
            Assert.Equal(cliente.ID, Preferences.Get("ID_Cliente", 0));
            Assert.Equal(account.GUID, Preferences.Get("GUID_ClienteNeutro", ""));

            // A second start finds the saved ids and goes straight to the home page without
            // showing FirstPage.
            S.Start();
            Assert.DoesNotContain("FirstPage", S.Wait("Label: Ciao"));
        }

        [Fact]
        public void RegistrationRefusesMissingConsentNameBadNumbersAndAKnownOne()
        {
            S.Start();
            S.Wait("FirstPage");
            // Both consents are needed to enable the button. With them but no names the tap gives
            // no alert; then the number is checked for presence, for at least 9 digits and for
            // digits only.
            S.Run("toggle " + Condizioni);
            Assert.Contains("[error] Button is disabled", S.Run("tap " + Registrati));
            S.Run("toggle " + Privacy);
            Assert.DoesNotContain("[alert]", S.Run("tap " + Registrati));
            S.Run($"type {Cognome} Bianchi");
            S.Run($"type {Nome} Luca");
            Assert.Contains("[alert] Registrati: Devi inserire il tuo numero di cellulare", S.Run("tap " + Registrati));
            S.Run("answer OK");
            S.Run($"type {Cellulare} 33345");
            Assert.Contains("almeno 9 cifre", S.Run("tap " + Registrati));
            S.Run("answer OK");
            S.Run($"type {Cellulare} 33345678a9");
            Assert.Contains("solo cifre", S.Run("tap " + Registrati));
            S.Run("answer OK");
            // 3331234567 is the known customer's number, so registration is refused with a pointer
            // to the SMS password, and nothing is saved.
            S.Run($"type {Cellulare} 3331234567");
            Assert.Contains("[alert] Registrati: Per rientrare userai la password inviata tramite SMS.", S.Run("tap " + Registrati));
            S.Run("answer OK");
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
        }

        [Fact]
        public void LoginSavesTheCustomerAndOpensTheHomePage()
        {
            S.Start();
            S.Wait("FirstPage");
            S.Run($"type {Cellulare} 3331234567");
            S.Run($"type {Password} mario123");
            S.Run("tap " + Entra);
            S.Wait("Label: Ciao Mario Rossi");
            // With no prefix chosen, the saved number carries +39; the push token kept locally is
            // also registered on account 1.
            Assert.Equal((88, 1, 2706), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_ClienteNeutro", 0), Preferences.Get("ID_Barbiere", 0)));
            Assert.Equal("+393331234567", Preferences.Get("NCellulare", ""));
            Assert.Contains(Preferences.Get("TokenFCM", ""), S.Server.State.ClienteNeutro(1).DeviceTokens);
        }

        [Fact]
        public void LoginSaysAWrongPasswordOrNoInternet()
        {
            S.Start();
            S.Wait("FirstPage");
            S.Run($"type {Cellulare} 3331234567");
            S.Run($"type {Password} mario12");
            Assert.Contains("[alert] Attenzione: Numero di cellulare o password errati.", S.Run("tap " + Entra));
            S.Run("answer OK");
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
            // Connectivity is static and shared, so the finally puts it back to keep later tests
            // from running offline.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Contains("[alert] Internet: Connessione a internet assente", S.Run("tap " + Entra));
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void RecoverPasswordSaysItWasSent()
        {
            S.Start();
            S.Wait("FirstPage");
            S.Run($"type {Cellulare} 3331234567");
            Assert.Contains("[prompt] Recupero password cliente", S.Run("tap " + RecuperaPassword));
            Assert.Contains("Ti abbiamo inviato la password", S.Run("answer mario.rossi@mail.example"));
        }

        [Fact]
        public void RecoveryRefusesNoNumberBadUnknownOrAnotherAccountsMailAndAFourthRequest()
        {
            S.Start();
            S.Wait("FirstPage");
            // The three prompts answered below (bad format, unknown address, another account's
            // address) each count as a request, so the fourth tap hits the limit and Sì offers an
            // e-mail to support.
            Assert.Contains("[alert] Recupera password: Devi inserire il tuo numero di cellulare", S.Run("tap " + RecuperaPassword));
            S.Run("answer OK");
            S.Run($"type {Cellulare} 3331234567");
            S.Run("tap " + RecuperaPassword);
            Assert.Contains("[alert] Recupera password: L'indirizzo email non è valido.", S.Run("answer mario"));
            S.Run("answer OK");
            S.Run("tap " + RecuperaPassword);
            Assert.Contains("[alert] anna.verdi@mail.exampl: Questo indirizzo email non risulta registrato.", S.Run("answer anna.verdi@mail.exampl"));
            S.Run("answer OK");
            S.Run("tap " + RecuperaPassword);
            Assert.Contains("non risulta valido o registrato", S.Run("answer anna.verdi@mail.example"));
            S.Run("answer OK");
            Assert.Contains("numero massimo di richieste", S.Run("tap " + RecuperaPassword));
            Assert.Contains("[email] to help@support.example", S.Run("answer Sì"));
        }

        [Fact]
        public void SocialSignInRegistersANewAccountAndCancelDoesNothing()
        {
            S.Start();
            S.Wait("FirstPage");
            // The sign-in page goes to the phone, and cancel returns no account, so nothing is
            // saved.
            Assert.Contains("[sign-in] https://auth.example/mobileauth/Facebook", S.Run("tap Entra con Facebook"));
            S.Run("answer cancel");
            Assert.Equal(0, Preferences.Get("ID_Cliente", 0));
            Assert.Contains("[sign-in] https://auth.example/mobileauth/Apple", S.Run("tap Entra con Apple"));
            // The answer is split at its first space into e-mail and name, and the name then into
            // first name Giulia and surname Neri.
            S.Run("answer giulia.neri@mail.example Giulia Neri");
            S.Wait("Label: Ciao");

            var account = S.Server.State.ClientiNeutri.Single(c => c.Email == "giulia.neri@mail.example");
            var cliente = S.Server.State.Clienti.Single(c => c.ID_ClienteNeutro == account.ID && c.ID_Barbiere == 2706);
            Assert.Equal(("Giulia", "Neri"), (cliente.Nome, cliente.Cognome));
            Assert.Equal((cliente.ID, account.ID), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_ClienteNeutro", 0)));
        }

        [Fact]
        public void SavedCustomerOfAnotherSalonWhoseAccountIsOursEntersHere()
        {
            // The saved ids 77, 1 and 1234 are replaced at start by customer 88 of salon 2706, the
            // salon's customer for account 1 as the log-in test shows, together with that salon's
            // GUID.
            S.SaveCustomer(77, 1, 1234);
            S.Start();
            Assert.Equal((88, 2706), (Preferences.Get("ID_Cliente", 0), Preferences.Get("ID_Barbiere", 0)));
            Assert.Equal("5d1c7a2e-2706-4b8e-9f3a-6c0e1b2d2706", Preferences.Get("GUID_Barbiere", ""));
        }
    }
}
