/*
 * These tests drive the app through a Session and read back the text it dumps for the open page.
 * Each test starts either signed in as a customer or from the first page, then checks the service
 * price list and its detail page. The checks cover prices, ranges, the group filter, photos,
 * ordering by use, the cache and the alert for an empty list. Server-side changes are made by
 * editing `s.Server.State` directly between steps.
 */
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>The service price list and a service's detail (ListinoPrestazioni, DettaglioPrestazione).</summary>
    public class ListinoPrestazioniTests
    {
        [Fact]
        public void ListinoMostraPrezziEFiltraPerGruppo()
        {
            using var s = new Session();
            s.StartAsCustomer();
            var listino = s.Open("Listino", "ListinoPrestazioni");
            // Each dumped line starts with its element number, so `\s+\d+\s+` skips from one label
            // to the next. This ties name, duration and price together as adjacent elements.
            Assert.Matches(@"Label: Taglio uomo\s+\d+\s+Label: 30 min\s+\d+\s+Label: € 15,00", listino);
            // A price range is three consecutive labels: lowest price, a dash, highest price.
            Assert.Matches(@"Label: € 12,00\s+\d+\s+Label: -\s+\d+\s+Label: € 15,00", listino);   // range
            // A "da" label before the price marks a starting price.
            Assert.Matches(@"Label: Colore\s+\d+\s+Label: 45 min\s+\d+\s+Label: da\s+\d+\s+Label: € 25,00", listino);
            // A service that can't be booked still appears with its price.
            Assert.Contains("Label: Shampoo", listino);                // not bookable, still listed
            Assert.DoesNotContain("Pulizia attrezzi", listino);        // internal use only
            // The group chips come first: "Tutto", then each group as a tappable Grid whose own
            // Label follows it.
            Assert.Matches(@"Label: Tutto\s+\d+ Grid: Capelli \[tap\]\s+\d+\s+Label: Capelli\s+\d+ Grid: Barba", listino);

            s.Tap("Barba");
            // The Barba group holds 2 services, so the item count alone proves the filter applied.
            var barba = s.Wait("CollectionView: 2 items");
            Assert.Contains("Label: Regolazione barba", barba);
            Assert.DoesNotContain("Label: Taglio uomo", barba);
            s.Tap("Tutto");
            // "Tutto" restores all 7 entries; the internal-use service is still excluded.
            s.Wait("CollectionView: 7 items");
        }

        [Fact]
        public void DettaglioMostraLeFotoDelBlobStoreETornaAlListino()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("Listino", "ListinoPrestazioni");
            s.Tap("Taglio uomo");
            // Waiting on the image line makes sure the photo from the blob store has loaded before
            // the page is inspected.
            var dettaglio = s.Wait("Image: 1-Foto-00.jpg");
            Assert.StartsWith("DettaglioPrestazione", dettaglio);
            Assert.Contains("Label: Taglio con forbici e macchinetta, rifinitura a rasoio.", dettaglio);
            // On the detail page, price and currency are separate labels, and so are duration and
            // unit.
            Assert.Matches(@"Label: 15,00\s+\d+\s+Label: €\s+\d+\s+Label: 30\s+\d+\s+Label: min", dettaglio);
            Assert.Contains("CarouselView: 1 items", dettaglio);

            s.Run("back");
            s.Tap("Taglio e shampoo");
            // This service has no photo to wait for, so the test waits on the page name instead.
            var senzaFoto = s.WaitPage("DettaglioPrestazione");
            Assert.Contains("Label: Taglio e shampoo", senzaFoto);
            // With no photos, no carousel is shown at all.
            Assert.DoesNotContain("CarouselView", senzaFoto);
        }

        [Fact]
        public void SenzaGruppiOrdinaPerPiuUsatoPiuRecenteENormale()
        {
            using var s = new Session("listino-senza-gruppi.json");
            s.StartAsCustomer();
            // Taglio uomo booked 3 times long ago, Barba once lately, Colore only in a cancelled booking.
            var usato = s.Open("Listino", "ListinoPrestazioni");
            // Without groups, three ordering chips replace the group chips.
            Assert.Matches(@"Label: Normale[\s\S]*Label: Più recente[\s\S]*Label: Più usato", usato);
            // The default order is by use: Taglio uomo (3 bookings) comes before Barba (1). Colore
            // comes last because its only booking was cancelled.
            Assert.Matches(@"Label: Taglio uomo[\s\S]*Label: Barba[\s\S]*Label: Colore", usato);
            s.Tap("Più recente");
            // Barba was booked most lately, so it moves first.
            Assert.Matches(@"Label: Barba[\s\S]*Label: Taglio uomo[\s\S]*Label: Colore", s.Run("show"));
            s.Tap("Normale");
            Assert.Matches(@"Label: Taglio uomo[\s\S]*Label: Barba[\s\S]*Label: Colore", s.Run("show"));
        }

        [Fact]
        public void LaCacheServeIlListinoFinoAlRefresh()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("Listino", "ListinoPrestazioni");
            s.Wait("Label: € 15,00");
            // The price changes on the server after the first load. Reopening the page still shows
            // € 15,00 from the cache; only "refresh" fetches € 18,00.
            s.Server.State.Salone(2706).Prestazioni[0].Prezzo = 18m;
            s.Run("back");
            Assert.Contains("Label: € 15,00", s.Open("Listino", "ListinoPrestazioni"));
            s.Run("refresh");
            s.Wait("Label: € 18,00");
        }

        [Fact]
        public void DallaPrimaPaginaIlSaloneMostraIlSuoListinoETorna()
        {
            using var s = new Session();
            // Plain `Start`, not signed in, lands on FirstPage.
            s.Start();
            s.Tap("Elenco barbieri");
            // "Elenco barbieri" opens the same 7-item list.
            var listino = s.Wait("CollectionView: 7 items");
            Assert.StartsWith("ListinoPrestazioni", listino);
            Assert.Contains("Label: Taglio uomo", listino);
            s.Run("back");
            s.WaitPage("FirstPage");
        }

        [Fact]
        public void SaloneSenzaPrestazioniDaLAvvisoDallaPrimaPagina()
        {
            using var s = new Session("salone-senza-prestazioni.json");
            s.Start();
            s.Tap("Elenco barbieri");
            // The alert is shown over the list page, so after OK a "back" is still needed to reach
            // FirstPage.
            s.Wait("[alert] Listino: Il listino non ha ancora nessuna voce. [OK]");
            s.Run("answer OK");
            s.Run("back");
            s.WaitPage("FirstPage");
        }
    }
}
