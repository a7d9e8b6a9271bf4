using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Prism;
using Prism.Navigation;
using ObneLin.Server.Data;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 12: gift cards, subscriptions and the bookings paid with them (ElencoGiftCard,
    /// ElencoAbbonamenti, ListaPrenotazioniAssociate*).</summary>
    public class CarteTests
    {
        /// <summary>Mario, logged in, opens a page as the home menu does, and waits for its list.</summary>
        static Session Apri(string pagina, int idCliente = 88)
        {
            var s = new Session();
            s.SaveCustomer(idCliente, 1, 2706);
            s.Start();
            var nav = (INavigationService)typeof(PrismApplicationBase)
                .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Phone.App);
            Device.BeginInvokeOnMainThread(() => nav.NavigateAsync(pagina));
            s.Run("show");
            return s;
        }

        /// <summary>The uses shown under "Utilizzato" for the first subscription of the page.</summary>
        static int Usate(string page) =>
            int.Parse(Regex.Match(page, @"Label: Utilizzato\s+\d+\s+Label: (\d+)").Groups[1].Value);

        [Fact]
        public void GiftCardsShowsTheActiveOnesAndSearchesByHolder()
        {
            using var s = Apri("ElencoGiftCard");
            var page = s.Run("show");
            Assert.StartsWith("ElencoGiftCard", page);
            Assert.Contains("CollectionView: 1 items", page);
            Assert.Contains("Label: 50,00 €", page);
            s.Run("type 4 xyz");
            Assert.Contains("Label: Nessuna carta regalo da visualizzare", s.Run("show"));
            s.Run("type 4 ROSS");
            Assert.Contains("CollectionView: 1 items", s.Run("show"));
        }

        [Fact]
        public void LockShowsThenHidesTheUsedUpGiftCards()
        {
            using var s = Apri("ElencoGiftCard");
            Assert.Contains("[toast] Abbonamenti CHIUSI visibili", s.Run("tap 5"));
            var page = s.Run("show");
            Assert.Contains("CollectionView: 2 items", page);
            Assert.Contains("Label: 20,00 €", page);
            Assert.Contains("[toast] Abbonamenti CHIUSI nascosti", s.Run("tap 5"));
            Assert.DoesNotContain("Label: 20,00 €", s.Run("show"));
        }

        [Fact]
        public void SubscriptionsShowUsesAndTheClosedOnesAfterTheLock()
        {
            using var s = Apri("ElencoAbbonamenti");
            var page = s.Run("show");
            Assert.Contains("Label: Taglio uomo", page);
            Assert.DoesNotContain("Regolazione barba", page);
            s.Run("tap 5");
            Assert.Contains("POST ListaAbbonamenti", s.Run("refresh"));
            page = s.Run("show");
            Assert.Contains("Label: Regolazione barba", page);
            Assert.Contains("CollectionView: 2 items", page);
        }

        [Fact]
        public void NoSubscriptionsSaysSo()
        {
            using var s = Apri("ElencoAbbonamenti", 89);
            Assert.Contains("[alert] Elenco Abbonamenti: Nessun abbonamento trovato.", s.Run("show"));
            s.Run("answer OK");
        }

        [Fact]
        public void TappedCardListsItsBookingsAndGoesBack()
        {
            using var s = Apri("ElencoGiftCard");
            s.Run("tap 5");
            s.Run("show");
            Assert.Contains("POST ListaPrenotazioniGiftCardAbbonamento {\"id\":\"2\"}", s.Run("tap 8"));
            var page = s.Run("show");
            Assert.StartsWith("ListaPrenotazioniAssociateGiftCard", page);
            Assert.Contains("Label: Taglio e shampoo", page);
            s.Run("type 4 barba");
            Assert.Contains("Nessuna prenotazione associata da visualizzare", s.Run("show"));
            s.Run("type 4 SHAMPOO");
            Assert.Contains("Label: Taglio e shampoo", s.Run("show"));
            s.Run("tap 1");
            Assert.StartsWith("ElencoGiftCard", s.Run("show"));
        }

        /// <summary>A booking of a subscribed service uses one; a cancelled one does not.</summary>
        [Fact]
        public void BookingASubscribedServiceUsesOne()
        {
            using var s = Apri("ElencoAbbonamenti");
            int usate = Usate(s.Run("show"));
            var prenotazioni = s.Server.State.Prenotazioni;
            var giorno = DateTime.Today.AddDays(3);
            var nuova = new Prenotazione { ID = 9001, ID_Cliente = 88, ID_Postazione = 1, DataOra = giorno.AddHours(10), DataOraFine = giorno.AddHours(10.5), Prestazioni = { 1 }, Prezzo = 15 };
            var annullata = new Prenotazione { ID = 9002, ID_Cliente = 88, ID_Postazione = 1, DataOra = giorno.AddHours(11), DataOraFine = giorno.AddHours(11.5), Prestazioni = { 1 }, Prezzo = 15, Stato = "C" };
            lock (s.Server.State) { prenotazioni.Add(nuova); prenotazioni.Add(annullata); }
            try
            {
                s.Run("refresh");
                Assert.Equal(usate + 1, Usate(s.Run("show")));
            }
            finally
            {
                lock (s.Server.State) { prenotazioni.Remove(nuova); prenotazioni.Remove(annullata); }
            }
        }
    }
}
