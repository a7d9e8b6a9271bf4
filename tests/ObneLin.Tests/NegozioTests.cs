/*
 * These tests exercise the shop: the article list, the detail page, the cart, the recipient
 * profile and the end page. They also cover the article suggested after booking a shave. Each test
 * gets its own signed-in Session, because xUnit builds a new class instance per test and disposes
 * it afterwards. The helpers chain together: Aggiungi adds an article through its detail page and
 * returns to the list, Carrello opens the cart from the list's Grid, and Ordina confirms, fills
 * the profile and reaches FineOrdine. Saved orders are then checked in
 * `S.Server.State.Documenti.Last()`.
 */
using System;
using System.Linq;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>The shop (ListinoArticoli, DettaglioArticolo, Carrello, ProfiloDestinatario, FineOrdine)
    /// from the home page's "Articoli", and the article suggested after a booking (ArticoloSuggerito).</summary>
    public sealed class NegozioTests : IDisposable
    {
        readonly Session S = new Session();

        /// <summary>
        /// Every test begins at the home page signed in as customer 88.
        /// </summary>
        public NegozioTests() => S.StartAsCustomer();

        public void Dispose() => S.Dispose();

        [Fact]
        public void ListinoCercaMostraLeOfferteENonApreUnCarrelloVuoto()
        {
            var listino = S.Open("Articoli", "ListinoArticoli");
            Assert.Contains("CollectionView: 3 items", listino);
            // The three articles are listed in this order, and Pettine is not listed at all.
            Assert.True(listino.IndexOf("Cera opaca") < listino.IndexOf("Olio da barba") && listino.IndexOf("Olio da barba") < listino.IndexOf("Shampoo"));
            Assert.DoesNotContain("Pettine", listino);

            // `Session.Number` picks the element number from the dumped line holding that text.
            // The typed commands address elements by that number.
            string cerca = Session.Number(listino, "SearchBar");
            // Search ignores case: "OLIO" still finds Olio da barba.
            S.Run("type " + cerca + " OLIO");
            S.Wait("CollectionView: 1 items");
            S.Run("type " + cerca + " ");
            // Typing a space restores the full list. The element right after the search bar is the
            // offers toggle, which shows a toast and filters to the one article on offer.
            Assert.Contains("[toast] Prodotti in offerta", S.Run("tap " + (int.Parse(cerca) + 1)));
            Assert.Contains("Olio da barba", S.Wait("CollectionView: 1 items"));

            // The list's Grid is the cart button; with an empty cart it shows an alert instead of
            // opening the cart.
            Assert.Contains("[alert] E-commerce: Il carrello è vuoto.", S.Run("tap " + Session.Number(listino, "Grid:")));
        }

        [Fact]
        public void LaQuantitaNonNumericaOZeroVieneRifiutataEQuellaOltreLaScortaRiportata()
        {
            S.Open("Articoli", "ListinoArticoli");
            S.Tap("Olio da barba");
            string entry = Session.Number(S.Wait("Button: Aggiungi"), "Entry");
            // A non-numeric or zero quantity is refused: the detail page stays open and the entry
            // keeps the typed text.
            foreach (var rifiutata in new[] { "abc", "0" })
            {
                S.Run("type " + entry + " " + rifiutata);
                S.Run("tap Aggiungi");
                Assert.Contains("Entry: " + rifiutata, S.Run("show"));
            }
            // 9 is over the 5 in stock, so the quantity is cut to 5, and "+" can't push it past 5.
            S.Run("type " + entry + " 9");
            S.Run("tap Aggiungi");
            Assert.Contains("Entry: 5", S.Run("show"));
            S.Run("tap +");
            Assert.Contains("Entry: 5", S.Run("show"));
            S.Run("tap Aggiungi");
            // The cart badge reads "1 |" once the line is in the cart.
            S.Wait("Grid: 1 |");
        }

        [Fact]
        public void SiOrdinaConConsegnaEPoiConRitiroInNegozio()
        {
            // With PayPal on, the profile offers "Pagamento elettronico".
            S.Server.State.Salone(2706).Impostazioni.PayPal = true;
            // "+" raises the quantity from 1 to 2, so the total is 2 × 14,90 = 29,80.
            var listino = Aggiungi("Olio da barba", "+");
            Assert.Contains("Grid: 1 |", listino);
            var carrello = Carrello(listino);
            Assert.Contains("Label: 14,90", carrello);
            Assert.Contains("Label: 29,80 €", carrello);

            var fine = Ordina("Pagamento elettronico", "Anna Bianchi");
            Assert.Contains("Ti abbiamo inviato una email di riepilogo", fine);
            Assert.DoesNotContain("Non è stato possibile", fine);
            var consegna = S.Server.State.Documenti.Last();
            Assert.Equal((88, false), (consegna.ID_Cliente, consegna.RitiroInNegozio));
            Assert.Equal((2, 2m), (consegna.Righe.Single().ID_Articolo, consegna.Righe.Single().Quantita));
            // The recipient typed on the profile page is stored inside the Fatturazione JSON.
            Assert.Contains("\"Destinatario\":\"Anna Bianchi\"", consegna.Fatturazione);

            // "Chiudi" leaves the end page, and a second, separate order is placed for pickup in
            // the shop.
            S.Tap("Chiudi");
            Carrello(Aggiungi("Cera opaca"));
            Ordina("Ritiro in negozio");
            var ritiro = S.Server.State.Documenti.Last();
            Assert.Equal((true, 1, 1m), (ritiro.RitiroInNegozio, ritiro.Righe.Single().ID_Articolo, ritiro.Righe.Single().Quantita));
        }

        [Fact]
        public void NelCarrelloSiCambiaLaQuantitaSiTolgonoRigheEIlTrasportoDiventaGratis()
        {
            Aggiungi("Cera opaca", "+");
            var carrello = Carrello(Aggiungi("Olio da barba"));
            // 2 × 12,50 + 14,90 = 39,90, with 6,90 for shipping.
            Assert.Contains("Label: 39,90 €", carrello);
            Assert.Contains("Label: 6,90 €", carrello);

            // Tapping a cart line asks for a quantity, and 0 removes the line.
            S.Run("tap " + Session.Number(carrello, "Label: Olio da barba"));
            S.Run("answer 0");
            Assert.Contains("CollectionView: 1 items", S.Run("show"));
            S.Run("tap " + Session.Number(carrello, "Label: Cera opaca"));
            // 5 × 12,50 = 62,50, and at this total shipping drops to 0,00.
            S.Run("answer 5");
            carrello = S.Run("show");
            Assert.Contains("Label: 62,50 €", carrello);
            Assert.Contains("Label: 0,00 €", carrello);

            // Swiping left asks for confirmation; after "Sì" the cart is empty and "Conferma" is
            // gone.
            Assert.Contains("[alert] Cancella riga:", S.Run("swipe " + Session.Number(carrello, "Label: Cera opaca") + " left"));
            S.Run("answer Sì");
            carrello = S.Run("show");
            Assert.Contains("Label: Il carrello è vuoto", carrello);
            Assert.DoesNotContain("Conferma", carrello);
        }

        [Fact]
        public void UnArticoloFinitoNelFrattempoVieneAzzeratoENonSiOrdina()
        {
            Aggiungi("Cera opaca");
            var listino = Aggiungi("Olio da barba");
            // Stock is zeroed after adding but before opening the cart. The total then counts only
            // Cera opaca (12,50), and tapping the Olio line raises an alert.
            S.Server.State.Salone(2706).Articoli.Single(a => a.ID == 2).Stock = 0;
            var carrello = Carrello(listino);
            Assert.Contains("Label: 12,50 €", carrello);
            Assert.Contains("[alert] Carrello: Alcuni articoli non sono più disponibili", S.Run("tap " + Session.Number(carrello, "Label: Olio da barba")));
            S.Run("answer OK");

            Ordina(null);
            // Only article 1 reaches the order; the zeroed line is dropped.
            Assert.Equal(new[] { 1 }, S.Server.State.Documenti.Last().Righe.Select(r => r.ID_Articolo));
        }

        [Fact]
        public void UnOrdineRifiutatoDalServerLoDice()
        {
            // The quantity is set through the cart's prompt, so the request reaches the server
            // carrying 6.
            var carrello = Carrello(Aggiungi("Olio da barba"));
            S.Run("tap " + Session.Number(carrello, "Label: Olio da barba"));
            S.Run("answer 6");   // more than the 5 in stock: the Server refuses the order

            var fine = Ordina(null);
            Assert.Contains("Non è stato possibile inviare l'ordine", fine);
            Assert.DoesNotContain("Ti abbiamo inviato", fine);
        }

        [Fact]
        public void LArticoloSuggeritoDopoLaPrenotazioneSiCompraConLaSuaQuantita()
        {
            var pagina = PrenotaLaBarba();
            Assert.Contains("Label: Perfetto dopo la rasatura.", pagina);

            // Typing "x" and tapping Compra keeps the page open.
            S.Run("type " + Session.Number(pagina, "Entry") + " x");
            S.Run("tap Compra");
            Assert.StartsWith("ArticoloSuggerito", S.Run("show"));
            S.Run("tap +");
            S.Run("tap +");
            pagina = S.Run("show");
            // 29,80 is 2 × 14,90.
            Assert.Contains("Label: 29,80 €", pagina);
            // A typed quantity is the one ordered.
            S.Run("type " + Session.Number(pagina, "Entry") + " 3");
            S.Run("tap Compra");
            Assert.Contains("Ti abbiamo inviato una email di riepilogo", S.WaitPage("FineOrdine"));
            var documento = S.Server.State.Documenti.Last();
            // The suggested article is ordered for pickup in the shop.
            Assert.Equal((2, 3m, true), (documento.Righe.Single().ID_Articolo, documento.Righe.Single().Quantita, documento.RitiroInNegozio));
        }

        [Fact]
        public void LArticoloSuggeritoSiCompraAncheSenzaPagamentoElettronicoNeRitiroInNegozio()
        {
            // Pickup is off and PayPal was never enabled, yet Compra still completes the order.
            S.Server.State.Salone(2706).Impostazioni.RitiroInNegozio = false;
            PrenotaLaBarba();
            S.Run("tap Compra");
            Assert.Contains("Ti abbiamo inviato una email di riepilogo", S.WaitPage("FineOrdine"));
        }

        // ---- helpers ----

        /// <summary>Books Regolazione barba, with which Olio da barba is suggested, on the first day and time offered.</summary>
        string PrenotaLaBarba()
        {
            S.Tap("Nuova prenotazione");
            S.Tap("Regolazione barba");
            S.Tap("Avanti");
            S.Tap("Marco");
            // The first day offered (the row under its list item) and its first free time.
            S.Run("tap " + (int.Parse(Session.Number(S.Wait("In che giorno?"), "item:")) + 1));
            S.Tap("Button: ");
            S.Tap("Button: Conferma");
            return S.WaitPage("ArticoloSuggerito");
        }

        /// <summary>From the list (opened from the home page when not shown), adds the article through its detail page.</summary>
        string Aggiungi(string articolo, params string[] tocchi)
        {
            // The list is opened only when it isn't already shown, so repeated calls add to the
            // same cart.
            if (!S.Run("show").StartsWith("ListinoArticoli"))
                S.Open("Articoli", "ListinoArticoli");
            S.Tap(articolo);
            S.Wait("Button: Aggiungi");
            // Extra taps, such as "+", adjust the quantity before adding.
            foreach (var tocco in tocchi)
                S.Run("tap " + tocco);
            S.Tap("Aggiungi");
            return S.WaitPage("ListinoArticoli");
        }

        string Carrello(string listino)
        {
            // The cart button's number is read from the list page's text, so the caller passes
            // that page in.
            S.Run("tap " + Session.Number(listino, "Grid:"));
            return S.WaitPage("Carrello");
        }

        /// <summary>Confirms the cart, chooses the payment/delivery option and the recipient, saves: the end page.</summary>
        string Ordina(string scelta, string destinatario = null)
        {
            S.Tap("Conferma");
            var profilo = S.WaitPage("ProfiloDestinatario");
            // A null choice keeps the option preselected on the profile page, and a null recipient
            // keeps the prefilled one.
            if (scelta != null)
                S.Run("tap " + Session.Number(profilo, "Label: " + scelta));
            if (destinatario != null)
                S.Run("type " + Session.Number(profilo, "Entry") + " " + destinatario);
            S.Tap("Salva");
            return S.WaitPage("FineOrdine");
        }
    }
}
