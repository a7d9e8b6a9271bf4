using System.Linq;
using System.Threading;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Booking against the salon's countdown: it reloads the times, shows on the confirmation, and sends the
    /// customer back to the days when it runs out there.</summary>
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
            // The confirmation shows its countdown to the last second.
            Assert.StartsWith("PrenotaConferma", p.S.Wait("Label: 1", r => r.EndsWith(" Label: 1")));
            p.S.WaitPage("PrenotaData");
            Assert.Empty(p.Nuove);
        }
    }
}
