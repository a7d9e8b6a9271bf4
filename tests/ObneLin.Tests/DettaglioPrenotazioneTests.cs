using System;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 8: reminders and calendar for an existing booking (DettaglioPrenotazione).</summary>
    public class DettaglioPrenotazioneTests
    {
        [Fact]
        public void FromTheNextBookingSetsTheReminderTheRatingNoticeAndTheChosenCalendar()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(DateTime.Today.AddDays(3).AddHours(15), minuti: 45);
            c.Apri("/MainPage");
            c.Run("tap Prossima prenotazione");
            Assert.Contains("Label: Personale", c.Run("show"));
            c.Run("tap Personale");
            Assert.Contains("PopUpCalendari", c.Run("show"));
            c.Run("tap 7");
            Assert.Contains("Label: Lavoro", c.Run("show") + c.Run("show"));
            c.Run("type 4 30");
            c.Run("toggle 9");
            var conferma = c.Run("tap Conferma");
            var giorno = p.DataOra.ToString("yyyy-MM-dd");
            Assert.Contains($"[notification] #{p.ID} {giorno} 14:30: Prenotazione", conferma);
            Assert.Contains($"[notification] #-{p.ID} {giorno} 16:15: Valuta la prestazione", conferma);
            Assert.Contains($"[calendar] added {giorno} 15:00-15:45 \"Colore da ", conferma);
            Assert.Contains("in Lavoro, reminders 60 min before", conferma);
            Assert.Contains("[alert] Recensione app", conferma);
            c.Run("answer Più tardi");
            Assert.Contains("MainPage", c.Run("show"));
        }
    }
}
