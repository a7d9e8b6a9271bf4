using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using ObneLin.Host;
using ObneLin.Server;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 5: the service price list and a service's detail (ListinoPrestazioni, DettaglioPrestazione).</summary>
    public class ListinoPrestazioniTests
    {
        [Fact]
        public void ListinoMostraPrezziEFiltraPerGruppo()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            var listino = Apri(s);
            Assert.Matches(@"Label: Taglio uomo\s+\d+\s+Label: 30 min\s+\d+\s+Label: € 15,00", listino);
            Assert.Matches(@"Label: € 12,00\s+\d+\s+Label: -\s+\d+\s+Label: € 15,00", listino);   // range
            Assert.Matches(@"Label: Colore\s+\d+\s+Label: 45 min\s+\d+\s+Label: da\s+\d+\s+Label: € 25,00", listino);
            Assert.Contains("Label: Shampoo", listino);                // not bookable, still listed
            Assert.DoesNotContain("Pulizia attrezzi", listino);        // internal use only
            Assert.Matches(@"Label: Tutto\s+\d+ Grid: Capelli \[tap\]\s+\d+\s+Label: Capelli\s+\d+ Grid: Barba", listino);

            var barba = Tocca(s, listino, "Barba");
            Assert.Contains("CollectionView: 2 items", barba);
            Assert.Contains("Label: Regolazione barba", barba);
            Assert.DoesNotContain("Label: Taglio uomo", barba);
            Assert.Contains("CollectionView: 7 items", Tocca(s, barba, "Tutto"));
        }

        [Fact]
        public void DettaglioMostraLeFotoDelBlobStoreETornaAlListino()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            var dettaglio = Tocca(s, Apri(s), "Taglio uomo", "DettaglioPrestazione");
            Assert.Contains("Label: Taglio con forbici e macchinetta, rifinitura a rasoio.", dettaglio);
            Assert.Matches(@"Label: 15,00\s+\d+\s+Label: €\s+\d+\s+Label: 30\s+\d+\s+Label: min", dettaglio);
            Assert.Contains("CarouselView: 1 items", dettaglio);
            Assert.Contains("Image: 1-Foto-00.jpg", dettaglio);

            s.Run("back");
            var senzaFoto = Tocca(s, Mostra(s, "ListinoPrestazioni"), "Taglio e shampoo", "DettaglioPrestazione");
            Assert.Contains("Label: Taglio e shampoo", senzaFoto);
            Assert.DoesNotContain("CarouselView", senzaFoto);
        }

        [Fact]
        public void SenzaGruppiOrdinaPerPiuUsatoPiuRecenteENormale()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            using var altro = new AltroServer("listino-senza-gruppi.json");
            // Taglio uomo booked 3 times long ago, Barba once lately, Colore only in a cancelled booking.
            var usato = Apri(s);
            Assert.Matches(@"Label: Normale[\s\S]*Label: Più recente[\s\S]*Label: Più usato", usato);
            Assert.Matches(@"Label: Taglio uomo[\s\S]*Label: Barba[\s\S]*Label: Colore", usato);
            Assert.Matches(@"Label: Barba[\s\S]*Label: Taglio uomo[\s\S]*Label: Colore", Tocca(s, usato, "Più recente"));
            Assert.Matches(@"Label: Taglio uomo[\s\S]*Label: Barba[\s\S]*Label: Colore", Tocca(s, usato, "Normale"));
        }

        [Fact]
        public void LaCacheServeIlListinoFinoAlRefresh()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            using var altro = new AltroServer("listino-senza-gruppi.json");
            Assert.Contains("Label: € 15,00", Apri(s));
            altro.Server.State.Salone(2706).Prestazioni[0].Prezzo = 18m;
            Assert.Contains("Label: € 15,00", Apri(s));
            s.Run("refresh");
            Assert.Contains("Label: € 18,00", s.Run("show"));
        }

        [Fact]
        public void SaloneSenzaPrestazioniDaLAvvisoDalPrimaPagina()
        {
            using var s = new Session();
            s.Start();
            using var altro = new AltroServer("salone-senza-prestazioni.json");
            var avviso = Apri(s, new NavigationParameters { { "_sonoInFirstPage", true }, { "id_barbiere", 2706 } });
            Assert.Contains("[alert] Listino: Il listino non ha ancora nessuna voce. [OK]", avviso);
            s.Run("answer OK");
            s.Run("back");
            Assert.StartsWith("FirstPage", s.Run("show"));
        }

        /// <summary>Opens the price list as the home menu (or FirstPage, with its parameters) does: the app's navigation
        /// service pushes it on top. Returns what was printed meanwhile and the page.</summary>
        static string Apri(Session s, NavigationParameters parametri = null)
        {
            var navigazione = (INavigationService)typeof(PrismApplicationBase)
                .GetProperty("NavigationService", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.Phone.App);
            Device.BeginInvokeOnMainThread(() => navigazione.NavigateAsync("ListinoPrestazioni", parametri));
            return s.Run("show") + Mostra(s, "ListinoPrestazioni");
        }

        /// <summary>Taps the label showing the text in the last show (`tap TEXT` would select the list item instead), then
        /// shows the page named (a page opens once its view model has read its data).</summary>
        static string Tocca(Session s, string schermo, string testo, string pagina = "ListinoPrestazioni")
        {
            var riga = Regex.Match(schermo, @"^\s*(\d+)\s+Label: " + Regex.Escape(testo) + "$", RegexOptions.Multiline);
            Assert.True(riga.Success, "no label " + testo);
            s.Run("tap " + riga.Groups[1].Value);
            return Mostra(s, pagina);
        }

        static string Mostra(Session s, string pagina)
        {
            var schermo = s.Run("show");
            for (int i = 0; i < 30 && !schermo.Contains(pagina + "\n") && !schermo.Contains("[alert]"); i++)
            {
                Thread.Sleep(100);
                schermo = s.Run("show");
            }
            return schermo;
        }

        /// <summary>A Server of its own on a test seed: the app's network goes to it until disposed, then back.</summary>
        sealed class AltroServer : IDisposable
        {
            readonly string _proxy = Environment.GetEnvironmentVariable("OBNELIN_PROXY");

            public AltroServer(string seme, [CallerFilePath] string qui = "")
            {
                Server = StandInServer.StartAsync(Path.Combine(Path.GetDirectoryName(qui), "seeds", seme)).GetAwaiter().GetResult();
                StandInNetwork.Use(Server.ProxyUri, StandInServer.CertificatePath);
            }

            public StandInServer Server { get; }

            public void Dispose()
            {
                StandInNetwork.Use(new Uri(_proxy), StandInServer.CertificatePath);
                Server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
