using System;
using System.Globalization;
using System.Linq;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// A recurring booking from the home page's "Prenotazione periodica": service → station → frequency and
    /// weekday → time → period → confirmation.
    /// </summary>
    public class PrenotazionePeriodicaTests
    {
        /// <summary>Up to the period: Taglio uomo with Marco, on Tuesdays (every 14 days unless left as shown), at 10:00.</summary>
        static string FinoAlPeriodo(Prova p, string frequenza = null)
        {
            p.S.Tap("Taglio uomo");
            p.S.Tap("Marco");
            // Waiting for Martedì also waits for the weekday list to load, and Monday and Sunday
            // must be missing from it.
            var giorni = p.S.Wait("Martedì");
            Assert.DoesNotContain("Lunedì", giorni);
            Assert.DoesNotContain("Domenica", giorni);
            if (frequenza != null)
                p.S.Tap(frequenza);
            p.S.Tap("Martedì");
            // The 10:00 to 12:15 times are offered, but 12:30 and 13:00 are not.
            var orari = p.S.Wait("10:00");
            Assert.Contains("Button: 09:00", orari);
            Assert.Contains("Button: 12:15", orari);
            Assert.DoesNotContain("12:30", orari);
            Assert.DoesNotContain("13:00", orari);
            p.S.Tap("10:00");
            return p.S.Wait("Riepilogo prenotazione");
        }

        /// <summary>
        /// Finds the calendar's number in the current `show` and picks the date on it; two calls in
        /// a row set the period's start and then its end.
        /// </summary>
        static string Calendario(Prova p, DateTime giorno) =>
            p.S.Run("pick " + Session.Number(p.S.Wait("SfCalendar"), "SfCalendar") + " " + giorno.ToString("yyyy-MM-dd"));

        /// <summary>The period from tomorrow for 55 days, then the summary page.</summary>
        static string Periodo(Prova p)
        {
            Calendario(p, DateTime.Today.AddDays(1));
            Calendario(p, DateTime.Today.AddDays(55));
            p.S.Tap("Riepilogo prenotazione");
            return p.S.Wait("Conferma prenotazione");
        }

        /// <summary>
        /// Lists the Tuesdays from tomorrow up to 55 days ahead, the same span Periodo picks, and
        /// keeps every (passo / 7)th one at 10:00. With passo 14 the step is 2, so indices 0, 2, 4
        /// and so on are kept, about half the Tuesdays; with 7 every one is kept.
        /// </summary>
        static DateTime[] Martedi(int passo) => Enumerable.Range(1, 55).Select(d => DateTime.Today.AddDays(d))
            .Where(d => d.DayOfWeek == DayOfWeek.Tuesday).Where((d, i) => i % (passo / 7) == 0).Select(d => d.AddHours(10)).ToArray();

        /// <summary>The series is booked, and the home page shows it as the next booking and in the count.</summary>
        [Fact]
        public void OgniQuattordiciGiorniIlMartediAlleDieci()
        {
            using var p = new Prova(voce: "Prenotazione periodica");
            FinoAlPeriodo(p, "14");
            var attese = Martedi(14);
            // The summary's count N. must equal the number of expected dates.
            Assert.Contains("N. " + attese.Length, Periodo(p));
            Assert.Contains("Confermate " + attese.Length + " su " + attese.Length + " Prenotazioni!", p.S.Tap("Conferma prenotazione"));
            p.S.Run("answer OK");
            var nuove = p.Nuove;
            Assert.Equal(attese, nuove.Select(x => x.DataOra));
            // Every booking in the series has the same ID_Serie, the customer of StartAsCustomer's
            // default (88), station 1, the single service 1 and 30 minutes of length.
            Assert.All(nuove, x => Assert.True(x.ID_Cliente == 88 && x.ID_Postazione == 1 && x.Tipo == "P" && x.ID_Serie == nuove[0].ID_Serie
                && x.DataOraFine == x.DataOra.AddMinutes(30) && x.Prestazioni.SequenceEqual(new[] { 1 })));

            // The home page's count is every future booking of customer 88 in the Server, the new
            // series included.
            var prossime = p.Stato.Prenotazioni.Count(x => x.ID_Cliente == 88 && x.DataOra > DateTime.Now);
            var casa = p.S.Wait("Prossime prenotazioni: " + prossime);
            Assert.Contains("Prossima prenotazione: " + attese[0].ToString("dddd d MMMM, HH:mm", new CultureInfo("it-IT")), casa);
        }

        /// <summary>Left as shown, the frequency is 7; another calendar chosen on the confirmation comes back to it and gets
        /// the events, at the salon's address; a Tuesday already taken on Marco is counted but not booked.</summary>
        [Fact]
        public void OgniSetteGiorniNelCalendarioScelto()
        {
            using var p = new Prova(accedi: true, voce: "Prenotazione periodica");
            var attese = Martedi(7);
            // The second Tuesday is occupied on station 1 from 9:45 to 10:15, which overlaps its
            // 10:00 to 10:30 slot.
            var presa = attese[1];
            p.Stato.Prenotazioni.Add(new Prenotazione { ID = 9999, ID_Cliente = 89, ID_Postazione = 1, DataOra = presa.AddMinutes(-15), DataOraFine = presa.AddMinutes(15), Prestazioni = { 3 } });
            FinoAlPeriodo(p);
            Assert.Contains("N. " + attese.Length, Periodo(p));
            p.S.Tap("Button: Personale");
            p.S.Tap("Lavoro");
            Assert.Contains("Button: Lavoro", p.S.WaitPage("PrenotazionePeriodicaConferma"));
            var fatto = p.S.Tap("Button: Conferma prenotazione");
            // The taken date still counts in the total but is not confirmed, so one fewer is
            // booked.
            Assert.Contains("Confermate " + (attese.Length - 1) + " su " + attese.Length + " Prenotazioni!", fatto);
            var eventi = p.S.Run("answer OK");
            // The booking added for customer 89 is left out of the comparison by filtering on
            // customer 88.
            Assert.Equal(attese.Where(d => d != presa), p.Nuove.Where(x => x.ID_Cliente == 88).Select(x => x.DataOra));
            Assert.Contains($"[calendar] added {attese[0]:yyyy-MM-dd} 10:00-10:30 \"", eventi);
            // Each booked date gets one calendar event with the salon's address and the calendar
            // chosen on the confirmation.
            Assert.Equal(attese.Length - 1, eventi.Split('\n').Count(r => r.StartsWith("[calendar] added") && r.Contains(" at Via Roma 12 Milano in Lavoro")));
        }

        [Fact]
        public void IlPeriodoSenzaDateOOltreUnAnnoERifiutato()
        {
            using var p = new Prova(voce: "Prenotazione periodica");
            FinoAlPeriodo(p);
            // With no dates picked, the summary is refused with the start-date message.
            Assert.Contains("La data iniziale non può essere precedente a oggi.", p.S.Tap("Riepilogo prenotazione"));
            p.S.Run("answer OK");
            Calendario(p, DateTime.Today);
            // Today to the same day next year spans 365 or 366 days, so it is refused.
            Calendario(p, DateTime.Today.AddYears(1));
            Assert.Contains("L'intervallo tra le date non può superare 365 gg", p.S.Tap("Riepilogo prenotazione"));
            p.S.Run("answer OK");
            // After both refusals the page on top is still the date range.
            Assert.StartsWith("DateRange", p.S.Run("show").TrimStart());
            Assert.Empty(p.Nuove);
        }
    }
}
