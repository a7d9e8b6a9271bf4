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
            using var p = new Prova(prima: q => q.Impostazioni.TimerPrenotazione = 2);
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            p.S.Tap("Marco");
            p.ScegliData(Prova.Giorno());
            Thread.Sleep(2200);
            Assert.Single(p.S.Wait("Button: 09:00").Split('\n'), r => r.Contains("Grid: Tutte"));
            p.S.Tap("Button: 09:00");
            p.S.WaitPage("PrenotaConferma");
            p.S.WaitPage("PrenotaData");
            Assert.Empty(p.Nuove);
        }
    }
}
