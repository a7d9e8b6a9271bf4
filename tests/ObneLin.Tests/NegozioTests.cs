using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObneLin.Server.Data;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 10: the shop (ListinoArticoli, DettaglioArticolo, Carrello, ProfiloDestinatario,
    /// FineOrdine, ArticoloSuggerito) and its Server functions.</summary>
    public class NegozioTests
    {
        [Fact]
        public void ListinoCercaMostraLeOfferteENonApreUnCarrelloVuoto()
        {
            using var s = Avvia();
            var listino = Apri(s, "/ListinoArticoli", DaMenu());
            Assert.Contains("CollectionView: 3 items", listino);
            Assert.True(listino.IndexOf("Cera opaca") < listino.IndexOf("Olio da barba") && listino.IndexOf("Olio da barba") < listino.IndexOf("Shampoo"));
            Assert.DoesNotContain("Pettine", listino);

            s.Run("type " + N(listino, "SearchBar") + " OLIO");
            Assert.Contains("CollectionView: 1 items", s.Run("show"));
            s.Run("type " + N(listino, "SearchBar") + " ");
            Assert.Contains("[toast] Prodotti in offerta", s.Run("tap " + (int.Parse(N(listino, "SearchBar")) + 1)));
            var offerte = s.Run("show");
            Assert.Contains("CollectionView: 1 items", offerte);
            Assert.Contains("Olio da barba", offerte);

            Assert.Contains("[alert] E-commerce: Il carrello è vuoto.", s.Run("tap " + N(listino, "Grid:")));
        }

        [Fact]
        public void DaFirstPageSiSfogliaSoltanto()
        {
            using var s = Avvia();
            var listino = Apri(s, "/ListinoArticoli", new NavigationParameters { { "id_barbiere", 2706 }, { "DaFirstPage", true } });
            Assert.DoesNotContain("Grid:", listino.Substring(0, listino.IndexOf("SearchBar")));
            Assert.Contains("[alert] Registrati: Registrati per poter ordinare.", s.Run("tap " + N(listino, "Label: Olio da barba")));
            Assert.StartsWith("ListinoArticoli", s.Run("show"));
        }

        [Fact]
        public void IlDettaglioAggiungeAlCarrelloAlPrezzoDiOfferta()
        {
            using var s = Avvia();
            Aggiungi(s, "Olio da barba", "+");
            var listino = s.Run("show");
            Assert.Contains("Grid: 1 |", listino);

            var carrello = Carrello(s, listino);
            Assert.Contains("Label: 14,90", carrello);
            Assert.Contains("Label: 29,80 €", carrello);
        }

        [Fact]
        public void LaQuantitaNonNumericaOZeroVieneRifiutataEQuellaOltreLaScortaRiportata()
        {
            using var s = Avvia();
            var listino = Apri(s, "/ListinoArticoli", DaMenu());
            s.Run("tap " + N(listino, "Label: Olio da barba"));
            string entry = N(s.Run("show"), "Entry");
            foreach (var rifiutata in new[] { "abc", "0" })
            {
                s.Run("type " + entry + " " + rifiutata);
                s.Run("tap Aggiungi");
                Assert.Contains("Entry: " + rifiutata, s.Run("show"));
            }
            s.Run("type " + entry + " 9");
            s.Run("tap Aggiungi");
            Assert.Contains("Entry: 5", s.Run("show"));
            s.Run("tap +");
            Assert.Contains("Entry: 5", s.Run("show"));
            s.Run("tap Aggiungi");
            Assert.Contains("Grid: 1 |", s.Run("show"));
        }

        [Fact]
        public void NelCarrelloSiCambiaLaQuantitaSiTolgonoRigheEIlTrasportoDiventaGratis()
        {
            using var s = Avvia();
            Aggiungi(s, "Cera opaca", "+");
            var carrello = Carrello(s, Aggiungi(s, "Olio da barba"));
            Assert.Contains("Label: 39,90 €", carrello);
            Assert.Contains("Label: 6,90 €", carrello);

            s.Run("tap " + N(carrello, "Label: Olio da barba"));
            s.Run("answer 0");
            carrello = s.Run("show");
            Assert.Contains("CollectionView: 1 items", carrello);
            s.Run("tap " + N(carrello, "Label: Cera opaca"));
            s.Run("answer 5");
            carrello = s.Run("show");
            Assert.Contains("Label: 62,50 €", carrello);
            Assert.Contains("Label: 0,00 €", carrello);

            Assert.Contains("[alert] Cancella riga:", s.Run("swipe " + N(carrello, "Label: Cera opaca") + " left"));
            s.Run("answer Sì");
            carrello = s.Run("show");
            Assert.Contains("Label: Il carrello è vuoto", carrello);
            Assert.DoesNotContain("Conferma", carrello);
        }

        [Fact]
        public void UnArticoloFinitoNelFrattempoVieneAzzeratoENonSiOrdina()
        {
            using var s = Avvia();
            using var stato = new Ripristino(s.Server.State);
            Aggiungi(s, "Cera opaca");
            var listino = Aggiungi(s, "Olio da barba");
            Articolo(s, 2).Stock = 0;
            var carrello = Carrello(s, listino);
            Assert.Contains("Label: 12,50 €", carrello);
            Assert.Contains("[alert] Carrello: Alcuni articoli non sono più disponibili", s.Run("tap " + N(carrello, "Label: Olio da barba")));
            s.Run("answer OK");

            Ordina(s, carrello, null);
            var documento = s.Server.State.Documenti.Last();
            Assert.Equal(new[] { 1 }, documento.Righe.Select(r => r.ID_Articolo));
            Assert.Equal(9, Articolo(s, 1).Stock);
        }

        [Fact]
        public void SiOrdinaConConsegnaEPoiConRitiroInNegozio()
        {
            using var s = Avvia();
            using var stato = new Ripristino(s.Server.State);
            s.Server.State.Salone(2706).Impostazioni.PayPal = true;
            int documenti = s.Server.State.Documenti.Count;

            var fine = Ordina(s, Carrello(s, Aggiungi(s, "Olio da barba", "+")), "Pagamento elettronico", "Anna Bianchi");
            Assert.Contains("Ti abbiamo inviato una email di riepilogo", fine);
            Assert.DoesNotContain("Non è stato possibile", fine);
            var consegna = s.Server.State.Documenti.Last();
            Assert.Equal((28, 88, false, 6.90m), (consegna.ID_TipoDocumento, consegna.ID_Cliente, consegna.RitiroInNegozio, consegna.SpeseTrasporto));
            Assert.Equal((2, 14.90m, 29.80m), (consegna.Righe.Single().ID_Articolo, consegna.Righe.Single().Prezzo, consegna.Righe.Single().Importo));
            Assert.Contains("Consegna a: Anna Bianchi", s.Server.State.Posta.Last().Testo);
            Assert.Equal("mario.rossi@mail.example", s.Server.State.Posta.Last().A);

            Ordina(s, Carrello(s, Aggiungi(s, "Cera opaca")), "Ritiro in negozio");
            var ritiro = s.Server.State.Documenti.Last();
            Assert.Equal((true, 0m, 12.50m), (ritiro.RitiroInNegozio, ritiro.SpeseTrasporto, ritiro.Righe.Single().Importo));
            Assert.Equal(documenti + 2, s.Server.State.Documenti.Count);
            Assert.Equal((3, 9), (Articolo(s, 2).Stock, Articolo(s, 1).Stock));
        }

        [Fact]
        public void UnOrdineOltreLaScortaFallisceENonCambiaNulla()
        {
            using var s = Avvia();
            using var stato = new Ripristino(s.Server.State);
            int documenti = s.Server.State.Documenti.Count;
            var carrello = Carrello(s, Aggiungi(s, "Olio da barba"));
            s.Run("tap " + N(carrello, "Label: Olio da barba"));
            s.Run("answer 6");

            var fine = Ordina(s, s.Run("show"), null);
            Assert.Contains("Non è stato possibile inviare l'ordine", fine);
            Assert.DoesNotContain("Ti abbiamo inviato", fine);
            Assert.Equal(documenti, s.Server.State.Documenti.Count);
            Assert.Equal(5, Articolo(s, 2).Stock);
        }

        [Fact]
        public void LArticoloSuggeritoSiCompraConLaSuaQuantita()
        {
            using var s = Avvia();
            using var stato = new Ripristino(s.Server.State);
            var olio = Articolo(s, 2);
            var scheda = new Models.Articolo
            {
                ID = olio.ID, Descrizione = olio.Descrizione, PrezzoVendita = olio.PrezzoVendita, InOfferta = olio.InOfferta,
                PrezzoVenditaInOfferta = olio.PrezzoVenditaInOfferta, Suggerimento = olio.Suggerimento, Disponibilita = olio.Stock
            };
            var pagina = Apri(s, "ArticoloSuggerito", new NavigationParameters { { "Scheda", scheda } });
            Assert.Contains("Label: Perfetto dopo la rasatura.", pagina);

            s.Run("type " + N(pagina, "Entry") + " x");
            s.Run("tap Compra");
            Assert.StartsWith("ArticoloSuggerito", s.Run("show"));
            s.Run("tap +");
            s.Run("tap +");
            Assert.Contains("Label: 29,80 €", s.Run("show"));
            s.Run("tap Compra");
            Assert.Contains("Ti abbiamo inviato una email di riepilogo", Attendi(s, "FineOrdine"));
            var documento = s.Server.State.Documenti.Last();
            Assert.Equal((2, 2m, true, 0m), (documento.Righe.Single().ID_Articolo, documento.Righe.Single().Quantita, documento.RitiroInNegozio, documento.SpeseTrasporto));
        }

        // ---- helpers ----

        static Session Avvia()
        {
            var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            s.Start();
            return s;
        }

        static NavigationParameters DaMenu() => new NavigationParameters
        {
            { "id_barbiere", 2706 }, { "nomebarbiere", "Barberia Il Baffo" }, { "id_cliente", 88 }, { "DaMenu", true }
        };

        /// <summary>Opens a page with the app's own navigation service, as the menu does, and shows it.</summary>
        static string Apri(Session s, string pagina, NavigationParameters parametri)
        {
            var navigazione = (INavigationService)typeof(PrismApplicationBase)
                .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Phone.App);
            Device.BeginInvokeOnMainThread(async () => await navigazione.NavigateAsync(pagina, parametri));
            s.Run("show");
            return s.Run("show");
        }

        /// <summary>The number of the first line of a show that contains the text.</summary>
        static string N(string show, string testo) =>
            show.Split('\n').First(l => l.Contains(testo)).Trim().Split(' ')[0];

        /// <summary>The page shown once it is the expected one (a view model may wait a moment before navigating).</summary>
        static string Attendi(Session s, string pagina)
        {
            string show = s.Run("show");
            for (int i = 0; i < 50 && !show.StartsWith(pagina); i++)
            {
                Thread.Sleep(100);
                show = s.Run("show");
            }
            return show;
        }

        /// <summary>From the list (opened from the menu when not shown), adds the article through its detail page.</summary>
        static string Aggiungi(Session s, string articolo, params string[] tocchi)
        {
            var listino = s.Run("show");
            if (!listino.StartsWith("ListinoArticoli"))
                listino = Apri(s, "/ListinoArticoli", DaMenu());
            s.Run("tap " + N(listino, "Label: " + articolo));
            foreach (var tocco in tocchi)
                s.Run("tap " + tocco);
            s.Run("tap Aggiungi");
            return s.Run("show");
        }

        static string Carrello(Session s, string listino)
        {
            s.Run("tap " + N(listino, "Grid:"));
            return Attendi(s, "Carrello");
        }

        /// <summary>Confirms the cart, chooses the payment/delivery option and the recipient, saves: the end page.</summary>
        static string Ordina(Session s, string carrello, string scelta, string destinatario = null)
        {
            s.Run("tap Conferma");
            var profilo = Attendi(s, "ProfiloDestinatario");
            if (scelta != null)
                s.Run("tap " + N(profilo, "Label: " + scelta));
            if (destinatario != null)
                s.Run("type " + N(profilo, "Entry") + " " + destinatario);
            s.Run("tap Salva");
            return Attendi(s, "FineOrdine");
        }

        static Articolo Articolo(Session s, int id) => s.Server.State.Salone(2706).Articoli.Single(a => a.ID == id);

        /// <summary>Puts back the stock, the settings, the documents and the mail the Server had (the Server serves every test).</summary>
        sealed class Ripristino : IDisposable
        {
            readonly State _stato;
            readonly int[] _scorte;
            readonly bool _payPal;
            readonly int _documenti, _posta;

            public Ripristino(State stato)
            {
                _stato = stato;
                _scorte = stato.Salone(2706).Articoli.Select(a => a.Stock).ToArray();
                _payPal = stato.Salone(2706).Impostazioni.PayPal;
                _documenti = stato.Documenti.Count;
                _posta = stato.Posta.Count;
            }

            public void Dispose()
            {
                var salone = _stato.Salone(2706);
                for (int i = 0; i < _scorte.Length; i++)
                    salone.Articoli[i].Stock = _scorte[i];
                salone.Impostazioni.PayPal = _payPal;
                _stato.Documenti.RemoveRange(_documenti, _stato.Documenti.Count - _documenti);
                _stato.Posta.RemoveRange(_posta, _stato.Posta.Count - _posta);
            }
        }
    }
}
