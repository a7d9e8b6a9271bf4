using System.Linq;
using ObneLin.Host;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Job 3 of booking: "Conferma e paga" with PayPal, whose stand-in answers unpaid unless a test pays.</summary>
    public class PrenotaPagamentoTests
    {
        [Fact]
        public void LaCaparraNonPagataNonPrenotaQuellaPagataSi()
        {
            using var p = new Prova();
            p.Impostazioni.PayPal = true;
            p.Impostazioni.PayPalID = "pagamenti@ilbaffo.example";
            string Paga()
            {
                p.Tocca("Colore");
                p.Tocca("Avanti");
                p.Tocca("QUALSIASI");
                p.ScegliData(Prova.Giorno());
                p.Tocca("Button: 09:00");
                // A deposit: only "Conferma e paga".
                Assert.DoesNotContain(p.Mostra().Split('\n'), r => r.TrimEnd().EndsWith("Button: Conferma"));
                return p.Tocca("Button: Conferma e paga");
            }

            var nonPagato = Paga();
            Assert.Contains("[paypal] Caparra € 5.00 to pagamenti@ilbaffo.example: not paid", nonPagato);
            Assert.Contains("[alert] Pagamento Ordine: C'è stato un errore nel pagamento, oppure è stato annullato.", nonPagato);
            Assert.Empty(p.Nuove);

            p.S.Run("answer OK");
            p.NuovaPrenotazione();
            PayPal.PagaProssimo();
            Paga();
            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((2, true, 5m), (prenotazione.ID_Postazione, prenotazione.Pagato, prenotazione.ImportoPagato));
        }
    }
}
