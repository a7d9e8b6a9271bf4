/*
 * Tests the gift card and subscription lists opened from the home page's menu as the saved
 * customer. It covers their search box (element 4), the lock (element 5) that shows or hides
 * used-up and closed entries, and the list of bookings a card paid for. The customer has an active
 * card of 50,00 € and a used-up one of 20,00 €.
 */
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Gift cards, subscriptions and the bookings paid with them (ElencoGiftCard,
    /// ElencoAbbonamenti, ListaPrenotazioniAssociate*), from the home page's menu.</summary>
    public class CarteTests
    {
        [Fact]
        public void GiftCardsShowTheActiveOnesAndSearchByHolder()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("Carte regalo", "ElencoGiftCard");
            Assert.Contains("Label: 50,00 €", s.Wait("CollectionView: 1 items"));
            s.Run("type 4 xyz");
            s.Wait("Label: Nessuna carta regalo da visualizzare");
            s.Run("type 4 ROSS");
            s.Wait("CollectionView: 1 items");
        }

        [Fact]
        public void LockShowsThenHidesTheUsedUpGiftCardsAndATappedCardListsItsBookings()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("Carte regalo", "ElencoGiftCard");
            s.Wait("CollectionView: 1 items");
            // Each tap on the lock flips it, so the second tap hides the used-up card again.
            Assert.Contains("[toast] Abbonamenti CHIUSI visibili", s.Run("tap 5"));
            Assert.Contains("Label: 20,00 €", s.Wait("CollectionView: 2 items"));
            Assert.Contains("[toast] Abbonamenti CHIUSI nascosti", s.Run("tap 5"));
            Assert.DoesNotContain("Label: 20,00 €", s.Wait("CollectionView: 1 items"));

            // The used-up card (shown again) lists the bookings it paid; back returns to the cards.
            s.Run("tap 5");
            var page = s.Wait("CollectionView: 2 items");
            // Session.Number finds the element number of the Grid row that holds 20,00 €; tapping
            // that row asks the server for that card's bookings, with id 2.
            Assert.Contains("POST ListaPrenotazioniGiftCardAbbonamento {\"id\":\"2\"}", s.Run("tap " + Session.Number(page, "Grid:", r => r.Contains("20,00 €"))));
            page = s.Wait("Label: Taglio e shampoo");
            Assert.StartsWith("ListaPrenotazioniAssociateGiftCard", page);
            s.Run("type 4 barba");
            s.Wait("Nessuna prenotazione associata da visualizzare");
            s.Run("type 4 SHAMPOO");
            s.Wait("Label: Taglio e shampoo");
            // Tapping element 1 leads back to the card list.
            s.Run("tap 1");
            s.WaitPage("ElencoGiftCard");
        }

        [Fact]
        public void SubscriptionsShowUsesAndTheClosedOnesAfterTheLock()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("Abbonamenti", "ElencoAbbonamenti");
            var page = s.Wait("Label: Taglio uomo");
            // One use is shown under Utilizzato, while the closed Regolazione barba subscription
            // stays hidden until the lock is tapped and the list refreshed.
            Assert.Matches(@"Label: Utilizzato\s+\d+\s+Label: 1\s", page);
            Assert.DoesNotContain("Regolazione barba", page);
            s.Run("tap 5");
            Assert.Contains("POST ListaAbbonamenti", s.Run("refresh"));
            Assert.Contains("CollectionView: 2 items", s.Wait("Label: Regolazione barba"));
        }

        [Fact]
        public void NoSubscriptionsSaysSo()
        {
            using var s = new Session();
            // Customer 89 has no subscriptions, so the menu entry gives an alert instead of
            // opening the list.
            s.StartAsCustomer(89, 2);
            Assert.Contains("[alert] Elenco Abbonamenti: Nessun abbonamento trovato.", s.Tap("Abbonamenti"));
            s.Run("answer OK");
        }
    }
}
