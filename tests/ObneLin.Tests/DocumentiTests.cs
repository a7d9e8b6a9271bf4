/*
 * Tests the orders list, an order's detail and the documents browser, all reached from the home
 * page's menu as customer 88. Data comes from the Server's State, and a Session built from
 * senza-ecommerce.json covers the empty case.
 */
using System;
using System.Linq;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>My orders (GestioneDocumenti, DettaglioDocumento) and my documents (MieiDocumenti), from the home page's menu.</summary>
    public class DocumentiTests
    {
        [Fact]
        public void OrdersOfTheLastYearShowWithTheirTotalsAndAnOrderItsRowsUnderItsDate()
        {
            using var s = new Session();
            // This order is dated a year and a day ago, so it falls outside the last-year window
            // and its 9,90 must not show.
            s.Server.State.Documenti.Add(new Documento { ID = 901, ID_Cliente = 88, Data = DateTime.Today.AddYears(-1).AddDays(-1), Righe = { new RigaDocumento { Importo = 9.90m } } });
            s.StartAsCustomer();
            s.Open("I miei ordini", "GestioneDocumenti");
            // Document 1 is the seeded order; its date labels both the list row and the detail
            // page.
            var data = s.Server.State.Documenti.Single(d => d.ID == 1).Data.ToString("dd/MM/yyyy");
            var pagina = s.Wait("Label: 31,90");
            Assert.Contains("Label: " + data, pagina);
            Assert.Contains("CollectionView: 1 items", pagina);
            Assert.DoesNotContain("9,90", pagina);

            s.Tap(data);
            pagina = s.Wait("item: CER01 | Cera opaca | 2");
            Assert.StartsWith("DettaglioDocumento", pagina);
            Assert.Contains("Label: " + data, pagina);
            Assert.Contains("Label: Prezzo:", pagina);
            Assert.Contains("Label: 12,50 €", pagina);
        }

        [Fact]
        public void WithoutOrdersTheListSaysSoAndPlusAlertsWhenTheSalonDoesNotSellOnline()
        {
            using var s = new Session("senza-ecommerce.json");
            s.StartAsCustomer();
            s.Open("I miei ordini", "GestioneDocumenti");
            var pagina = s.Wait("Label: Nessun ordine");
            // Session.Number finds the tappable image, the plus, whose tap gives the no-shop
            // alert.
            Assert.Contains("[alert] E-commerce: Il negozio online non è attivo per questo salone.", s.Run("tap " + Session.Number(pagina, "Image: [tap]")));
            s.Run("answer OK");
        }

        [Fact]
        public void DocumentsOpenAFolderAtATimeAndGoBackToTheTop()
        {
            using var s = new Session();
            s.StartAsCustomer();
            s.Open("I miei documenti", "MieiDocumenti");
            var radice = s.Wait("Privacy.pdf");
            // At the root the path label is /, and Consenso.pdf is not among the listed entries.
            Assert.Contains("Label: /\n", radice);
            Assert.DoesNotContain("Consenso.pdf", radice);

            s.Tap("Fatture");
            Assert.Contains("Label: /Fatture/\n", s.Wait("Label: Fattura-2025-001.pdf"));
            s.Tap("2024");
            s.Wait("Label: Fattura-2024-031.pdf");

            // Element 2 goes up one folder. Each predicate waits for a dump that ends with the
            // path, so a page still showing /Fatture/2024/, which contains /Fatture/, does not
            // pass.
            s.Run("tap 2");
            s.Wait("Label: /Fatture/", r => r.Trim().EndsWith("/Fatture/"));
            s.Run("tap 2");
            s.Wait("Label: /", r => r.Trim().EndsWith("Label: /"));
            Assert.Contains("[open] https://storage.example/barbershop/Documenti/88/Privacy.pdf", s.Tap("Privacy.pdf"));
        }
    }
}
