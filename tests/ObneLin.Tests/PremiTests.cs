using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObneLin.Host;
using ObneLin.Server;
using ObneLin.Server.Data;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 13: loyalty points and prizes (Premi: SituazionePremi, ElencoPremi, MieiPremi). Mario (seed): bookings of
    /// 15 € and 10 € done, one of 20 € to come; 5 points a euro; prizes at 100, 150, 200 points; the first one handed over.</summary>
    public class PremiTests
    {
        [Fact]
        public void SituazioneMostraIPuntiEIlProssimoPremio()
        {
            using var s = Avvia();
            using var server = new ServerProprio();
            var situazione = Apri(s, "Label: Olio da barba in regalo");
            Assert.StartsWith("SituazionePremi", situazione);
            Assert.Matches(@"Label: Punti raggiunti\s+\d+ Label: 125\s+\d+ Label: Punti al prossimo premio\s+\d+ Label: 150\s+" +
                @"\d+ Label: Prossimo premio\s+\d+ Label: Olio da barba in regalo", situazione);
        }

        [Fact]
        public void ElencoMostraOgniPremioConPuntiEColore()
        {
            using var s = Avvia();
            using var server = new ServerProprio();
            Apri(s, "Label: Olio da barba in regalo");
            var elenco = Attendi(s, "tap Elenco premi", "CollectionView: 3 items");
            Assert.Matches(@"item: Sconto 5 euro \| 100 punti[\s\S]*item: Olio da barba in regalo \| 150 punti[\s\S]*item: Taglio omaggio \| 200 punti", elenco);
            Assert.Equal(new[] { "#FF43A047", "#FFF9A825", "#FFE53935" },
                Discendenti(Scheda(s, 1)).OfType<BoxView>().Where(b => b.WidthRequest == 5).Select(b => b.BackgroundColor.ToHex()));
        }

        [Fact]
        public void MieiPremiMostraIlPremioConsegnato()
        {
            using var s = Avvia();
            using var server = new ServerProprio();
            Apri(s, "Label: Olio da barba in regalo");
            var miei = Attendi(s, "tap I miei premi", "CollectionView: 1 items");
            Assert.Contains("item: " + DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy") + " | Sconto 5 euro | 100 punti", miei);
            Assert.Equal(new[] { "check" }, Consegne(s));
        }

        [Fact]
        public void UnaPrenotazioneFattaPortaUnPremioDaConsegnare()
        {
            using var s = Avvia();
            using var server = new ServerProprio();
            server.Prenota(5m, -1);   // +25 points: 150
            Assert.Matches(@"Label: 150\s+\d+ Label: Punti al prossimo premio\s+\d+ Label: 200", Apri(s, "Label: Taglio omaggio"));
            var miei = Attendi(s, "tap I miei premi", "CollectionView: 2 items");
            Assert.Matches(@"item: " + DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy") + @" \| Olio da barba in regalo \| 150 punti[\s\S]*item: .* \| Sconto 5 euro", miei);
            Assert.Equal(new[] { "grayuncheck", "check" }, Consegne(s));
            // The prize earned is kept once, not handed over: what the home page's popup looks for.
            Assert.Single(server.State.PremiClienti, p => p.ID_Cliente == 88 && p.ID_Premio == 2 && !p.Consegnato);
        }

        [Fact]
        public void ContanoLePrenotazioniFatteEDopoIlPremioPiuAltoLaRaccoltaRiparte()
        {
            using var s = Avvia();
            using var server = new ServerProprio();
            server.Prenota(100m, -2, "C");   // cancelled: no points
            server.Prenota(20m, -1);         // +100 points: 225, past 150 and 200; the card restarts with 25
            Assert.Matches(@"Label: 25\s+\d+ Label: Punti al prossimo premio\s+\d+ Label: 100\s+\d+ Label: Prossimo premio\s+\d+ Label: Sconto 5 euro",
                Apri(s, "Label: Sconto 5 euro"));
            Assert.Matches(@"Taglio omaggio \| 200 punti[\s\S]*Olio da barba in regalo \| 150 punti[\s\S]*Sconto 5 euro \| 100 punti",
                Attendi(s, "tap I miei premi", "CollectionView: 3 items"));
        }

        [Fact]
        public void LaHomeAnnunciaIlPremioDaConsegnare()
        {
            using var s = Avvia();
            Assert.DoesNotContain("Hai un premio da ritirare", s.Run("show"));
            using var server = new ServerProprio();
            server.Prenota(5m, -1);   // 150 points: a prize earned, not handed over
            Apri(s, "Hai un premio da ritirare", "/MainPage");
        }

        static Session Avvia()
        {
            var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            return s;
        }

        /// <summary>Opens Premi as the home menu does: the app's navigation service pushes it on top. Waits for the text.</summary>
        static string Apri(Session s, string atteso, string pagina = "Premi")
        {
            var navigazione = (INavigationService)typeof(PrismApplicationBase)
                .GetProperty("NavigationService", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.Phone.App);
            Device.BeginInvokeOnMainThread(() => navigazione.NavigateAsync(pagina));
            var schermo = Attendi(s, "show", atteso);
            Assert.Contains(atteso, schermo);
            return schermo;
        }

        /// <summary>Runs the command, then shows the page until it holds the text (the tabs read their data as they are made).</summary>
        static string Attendi(Session s, string comando, string atteso)
        {
            s.Run(comando);
            var schermo = s.Run("show");
            for (int i = 0; i < 30 && !schermo.Contains(atteso); i++)
            {
                Thread.Sleep(100);
                schermo = s.Run("show");
            }
            return schermo;
        }

        /// <summary>A tab of Premi (0 SituazionePremi, 1 ElencoPremi, 2 MieiPremi).</summary>
        static Page Scheda(Session s, int n) =>
            ((TabbedPage)(s.Phone.App.MainPage.Navigation.ModalStack.LastOrDefault() ?? s.Phone.App.MainPage)).Children[n];

        /// <summary>The mark shown beside each of my prizes, in order: "check" handed over, "grayuncheck" not yet (the Host
        /// prints no name for a resource image).</summary>
        static string[] Consegne(Session s) => Discendenti(Scheda(s, 2)).OfType<Image>()
            .Where(i => i.IsVisible && i.Source is UriImageSource u && u.Uri.OriginalString.EndsWith("check.svg"))
            .Select(i => ((UriImageSource)i.Source).Uri.OriginalString.Split('.')[^2]).ToArray();

        static System.Collections.Generic.IEnumerable<Element> Discendenti(Element e) =>
            ((IElementController)e).LogicalChildren.SelectMany(c => new[] { c }.Concat(Discendenti(c)));

        /// <summary>A Server of its own on the usual seed, so what a test adds stays with it: the app's network goes to it
        /// until disposed, then back to the shared one. Made after the session has started.</summary>
        sealed class ServerProprio : IDisposable
        {
            readonly StandInServer _server = StandInServer.StartAsync().GetAwaiter().GetResult();

            public ServerProprio()
            {
                StandInNetwork.Use(_server.ProxyUri, StandInServer.CertificatePath);
            }

            public State State => _server.State;

            /// <summary>A booking of Mario's, days from today at 10:00.</summary>
            public void Prenota(decimal prezzo, int giorni, string stato = "A") =>
                State.Prenotazioni.Add(new Prenotazione { ID = State.NuovoId(State.Prenotazioni, p => p.ID), ID_Cliente = 88, ID_Postazione = 1,
                    DataOra = DateTime.Today.AddDays(giorni).AddHours(10), DataOraFine = DateTime.Today.AddDays(giorni).AddHours(10.5),
                    Prestazioni = { 1 }, Prezzo = prezzo, Stato = stato });

            public void Dispose()
            {
                StandInNetwork.Use(new Uri(Environment.GetEnvironmentVariable("OBNELIN_PROXY")), StandInServer.CertificatePath);
                _server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
