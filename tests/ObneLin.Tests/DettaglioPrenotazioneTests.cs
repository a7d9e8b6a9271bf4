using System;
using Prism.Navigation;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 8: reminders and calendar for an existing booking (DettaglioPrenotazione).</summary>
    public class DettaglioPrenotazioneTests
    {
        [Fact]
        public void SetsTheReminderTheRatingNoticeAndTheCalendarEvent()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(DateTime.Today.AddDays(3).AddHours(15), minuti: 45);
            var pagina = c.Apri("DettaglioPrenotazione", new NavigationParameters { { "Scheda", GestionePrenotazioniTests.InChiaro(p) } });
            Assert.Contains("Label: Personale", pagina);
            c.Run("type 4 30");
            c.Run("toggle 9");
            var conferma = c.Run("tap Conferma");
            var giorno = p.DataOra.ToString("yyyy-MM-dd");
            Assert.Contains($"[notification] #{p.ID} {giorno} 14:30: Prenotazione", conferma);
            Assert.Contains($"[notification] #-{p.ID} {giorno} 16:15: Valuta la prestazione", conferma);
            Assert.Contains($"[calendar] added {giorno} 15:00-15:45 \"Colore da ", conferma);
            Assert.Contains("in Personale, reminders 60 min before", conferma);
            Assert.Contains("[alert] Recensione app", conferma);
            c.Run("answer Più tardi");
        }
    }
}
