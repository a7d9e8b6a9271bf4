/*
 * Books the customer for 15:00 to 15:45 three days ahead, then opens that booking from the home
 * page, chooses the Lavoro calendar and a 30-minute reminder, and checks what Conferma schedules.
 */
using System;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Reminders and calendar for an existing booking (DettaglioPrenotazione).</summary>
    public class DettaglioPrenotazioneTests
    {
        [Fact]
        public void FromTheNextBookingSetsTheReminderTheRatingNoticeAndTheChosenCalendar()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(DateTime.Today.AddDays(3).AddHours(15), minuti: 45);
            var S = c.S;
            c.Avvia();
            S.Tap("Prossima prenotazione");
            S.Tap("Personale");
            S.Wait("PopUpCalendari");
            S.Run("tap 7");
            S.Wait("Label: Lavoro");
            S.Run("type 4 30");
            S.Run("toggle 9");
            var conferma = S.Run("tap Conferma");
            var giorno = p.DataOra.ToString("yyyy-MM-dd");
            // 14:30 is 30 minutes before the 15:00 start; the rating notice, under the negated id,
            // comes at 16:15, half an hour after the 15:45 end.
            Assert.Contains($"[notification] #{p.ID} {giorno} 14:30: Prenotazione", conferma);
            Assert.Contains($"[notification] #-{p.ID} {giorno} 16:15: Valuta la prestazione", conferma);
            Assert.Contains($"[calendar] added {giorno} 15:00-15:45 \"Colore da ", conferma);
            Assert.Contains("in Lavoro, reminders 60 min before", conferma);
            Assert.Contains("[alert] Recensione app", conferma);
            S.Run("answer Più tardi");
            S.WaitPage("MainPage");
        }
    }
}
