using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ObneLin.Host;
using ObneLin.Server;
using ObneLin.Server.Data;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 11: my orders (GestioneDocumenti, DettaglioDocumento) and my documents (MieiDocumenti).</summary>
    public class DocumentiTests
    {
        /// <summary>Opens a page as the home menu does (pushed by name) and shows it.</summary>
        static string Apri(Session s, string pagina)
        {
            var navigazione = (INavigationService)typeof(PrismApplicationBase)
                .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Phone.App);
            Device.BeginInvokeOnMainThread(() => navigazione.NavigateAsync(pagina));
            s.Run("resume");
            return s.Run("show");
        }

        /// <summary>Taps the first tappable element showing the text.</summary>
        static string Tocca(Session s, string pagina, string testo)
        {
            var riga = pagina.Split('\n').First(l => l.Contains(testo) && l.Contains("[tap]"));
            return s.Run("tap " + riga.Trim().Split(' ')[0]);
        }

        static Session Mario()
        {
            var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            return s;
        }

        [Fact]
        public void OrdersOfTheLastYearShowWithTheirTotals()
        {
            using var s = new Session();
            var vecchio = new Documento { ID = 901, ID_Cliente = 88, Data = DateTime.Today.AddYears(-1).AddDays(-1), Righe = { new RigaDocumento { Importo = 9.90m } } };
            s.Server.State.Documenti.Add(vecchio);
            try
            {
                s.SaveCustomer(88, 1, 2706);
                s.Start();
                var pagina = Apri(s, "GestioneDocumenti");
                Assert.Contains(s.Server.State.Documenti.Single(d => d.ID == 1).Data.ToString("dd/MM/yyyy"), pagina);
                Assert.Contains("Label: 31,90", pagina);
                Assert.DoesNotContain("9,90", pagina);
            }
            finally
            {
                s.Server.State.Documenti.Remove(vecchio);
            }
        }

        [Fact]
        public void AnOrderShowsItsRowsUnderItsDate()
        {
            using var s = Mario();
            var data = s.Server.State.Documenti.Single(d => d.ID == 1).Data.ToString("dd/MM/yyyy");
            Tocca(s, Apri(s, "GestioneDocumenti"), data);
            var dettaglio = s.Run("show");
            Assert.StartsWith("DettaglioDocumento", dettaglio);
            Assert.Contains("Label: " + data, dettaglio);
            Assert.Contains("item: CER01 | Cera opaca | 2", dettaglio);
            Assert.Contains("Label: 12,50 €", dettaglio);
        }

        [Fact]
        public void WithoutOrdersTheListSaysSoAndPlusAlertsWhenTheSalonDoesNotSellOnline()
        {
            using var s = new Session();
            var senzaEcommerce = StandInServer.StartAsync(Path.Combine(AppContext.BaseDirectory, "seeds", "senza-ecommerce.json")).GetAwaiter().GetResult();
            StandInNetwork.Use(senzaEcommerce.ProxyUri, StandInServer.CertificatePath);
            try
            {
                s.SaveCustomer(88, 1, 2706);
                s.Start();
                var pagina = Apri(s, "GestioneDocumenti");
                Assert.Contains("Label: Nessun ordine", pagina);
                Assert.Contains("[alert] E-commerce: Il negozio online non è attivo per questo salone.", Tocca(s, pagina, "Image: [tap]"));
                s.Run("answer OK");
            }
            finally
            {
                StandInNetwork.Use(s.Server.ProxyUri, StandInServer.CertificatePath);
                senzaEcommerce.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void DocumentsOpenAFolderAtATimeAndGoBackToTheTop()
        {
            using var s = Mario();
            var radice = Apri(s, "MieiDocumenti");
            Assert.Contains("Label: /\n", radice);
            Assert.Contains("Privacy.pdf", radice);
            Assert.DoesNotContain("Consenso.pdf", radice);

            Tocca(s, radice, "Fatture");
            var fatture = s.Run("show");
            Assert.Contains("Label: /Fatture/\n", fatture);
            Assert.Contains("Label: Fattura-2025-001.pdf", fatture);

            Tocca(s, fatture, "2024");
            Assert.Contains("Label: Fattura-2024-031.pdf", s.Run("show"));

            s.Run("tap 2");
            Assert.Contains("Label: /Fatture/\n", s.Run("show"));
            s.Run("tap 2");
            radice = s.Run("show");
            Assert.Contains("Label: /\n", radice);
            Assert.Contains("[open] https://storage.example/barbershop/Documenti/88/Privacy.pdf", Tocca(s, radice, "Privacy.pdf"));
        }
    }
}
