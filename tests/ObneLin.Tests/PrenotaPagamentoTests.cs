using System.Linq;
using ObneLin.Host;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Booking paid through "Conferma e paga" with PayPal, whose stand-in answers unpaid unless a test pays.</summary>
    public class PrenotaPagamentoTests
    {
        [Fact]
        public void LaCaparraNonPagataNonPrenotaQuellaPagataSi()
        {
            using var p = new Prova(prima: q => { q.Impostazioni.PayPal = true; q.Impostazioni.PayPalID = "pagamenti@ilbaffo.example"; });
            string Paga()
            {
                p.S.Tap("Colore");
                p.S.Tap("Avanti");
                p.S.Tap("QUALSIASI");
                p.ScegliData(Prova.Giorno());
                p.S.Tap("Button: 09:00");
                // A deposit: only "Conferma e paga".
                Assert.DoesNotContain(p.S.Wait("Button: Conferma e paga").Split('\n'), r => r.TrimEnd().EndsWith("Button: Conferma"));
                return p.S.Tap("Button: Conferma e paga");
            }

            var nonPagato = Paga();
            Assert.Contains("[paypal] Caparra € 5.00 to pagamenti@ilbaffo.example: not paid", nonPagato);
            Assert.Contains("[alert] Pagamento Ordine: C'è stato un errore nel pagamento, oppure è stato annullato.", nonPagato);
            Assert.Empty(p.Nuove);

            // Back on the home page, a second try.
            p.S.Run("answer OK");
            p.S.Tap("Nuova prenotazione");
            PayPal.PagaProssimo();
            Paga();
            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((2, true, 5m), (prenotazione.ID_Postazione, prenotazione.Pagato, prenotazione.ImportoPagato));
        }
    }
}
