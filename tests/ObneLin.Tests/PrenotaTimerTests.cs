using System.Linq;
using System.Threading;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Job 4 of booking: the salon's countdown reloads the times, and sends the customer back to the days
    /// when it runs out on the confirmation.</summary>
    public class PrenotaTimerTests
    {
        [Fact]
        public void IlTempoRileggeGliOrariPoiRiportaAiGiorni()
        {
            using var p = new Prova();
            p.Impostazioni.TimerPrenotazione = 2;
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            p.Tocca("Marco");
            p.ScegliData(Prova.Giorno());
            Thread.Sleep(2200);
            Assert.Single(p.Mostra().Split('\n'), r => r.Contains("Grid: Tutte"));
            p.Tocca("Button: 09:00");
            Assert.True(p.InPagina("PrenotaConferma"));
            Thread.Sleep(2000);
            Assert.True(p.InPagina("PrenotaData"));
            Assert.Empty(p.Nuove);
        }
    }
}
