/*
 * Tests that drive a scripted app session through booking flows, then check the Server's state and
 * the session's output. Prova applies the optional pre-start changes, records the highest booking
 * ID, and starts the app either by logging in or with a saved customer. It then taps the home-page
 * entry. Nuove compares each booking against that recorded ID to find the ones created during the
 * test. Apri edits opening hours through reflection, and Giorno picks a test day that skips Sunday
 * and Monday.
 */
using System;
using System.Globalization;
using System.Linq;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// A customer's booking session: the salon's settings changed before the start, the customer saved (or
    /// logged in, which saves the salon's GUID and address), then the home page's entry tapped.
    /// </summary>
    sealed class Prova : IDisposable
    {
        public readonly Session S = new Session();
        /// <summary>
        /// Highest booking ID at start-up. It includes any bookings that prima added, so Nuove
        /// ignores those. Max throws if the Server has no bookings at all.
        /// </summary>
        readonly int _ultima;

        /// <param name="prima">changes to the Server's data (the salon's settings …), made before the app starts</param>
        /// <param name="accedi">logs in as Mario Rossi from FirstPage instead of starting with the customer saved</param>
        public Prova(int idCliente = 88, int idNeutro = 1, Action<Prova> prima = null, bool accedi = false, string voce = "Nuova prenotazione")
        {
            // Runs before _ultima is read and before the app starts, so changed settings and
            // inserted bookings are already in place when the first page loads.
            prima?.Invoke(this);
            _ultima = Stato.Prenotazioni.Max(p => p.ID);
            if (accedi)
            {
                S.Start();
                var pagina = S.Wait("Button: Entra");
                // Session.Number looks up the control's number in the current page dump; the
                // "type" command needs that number to address the field.
                S.Run("type " + Session.Number(pagina, "Numero di cellulare") + " 3331234567");
                S.Run("type " + Session.Number(pagina, "[placeholder: Password]") + " mario123");
                S.Tap("Button: Entra");
                S.Wait("Label: Ciao");
            }
            else
                S.StartAsCustomer(idCliente, idNeutro);
            // The home-page entry to open; it defaults to a new booking.
            S.Tap(voce);
        }

        public State Stato => S.Server.State;
        /// <summary>
        /// Every helper that changes settings or hours edits salon 2706.
        /// </summary>
        public Impostazioni Impostazioni => Stato.Salone(2706).Impostazioni;
        /// <summary>The bookings made since the start, in order of time.</summary>
        public Prenotazione[] Nuove => Stato.Prenotazioni.Where(p => p.ID > _ultima).OrderBy(p => p.DataOra).ToArray();

        /// <summary>"Scegli un'altra data", then the day on the calendar.</summary>
        public string ScegliData(DateTime giorno, bool apri = true)
        {
            // Pass apri false when the calendar is already open, for example after an alert on a
            // refused day has been dismissed.
            if (apri)
                S.Tap("Scegli un'altra data");
            // Returns the output of the pick, so callers can assert on alerts it raises; the day
            // is sent as yyyy-MM-dd.
            return S.Run("pick " + Session.Number(S.Wait("SfCalendar"), "SfCalendar") + " " + giorno.ToString("yyyy-MM-dd"));
        }

        /// <summary>Opens the salon on that day from inizio to fine only (or closes it, with "" and "").</summary>
        public void Apri(DateTime giorno, string inizio = "09:00", string fine = "13:00")
        {
            // The array is indexed by DayOfWeek, where Sunday is 0, so a Tuesday gives "Mar" and
            // the properties set are MarMattinaInizio and so on.
            var nome = new[] { "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" }[(int)giorno.DayOfWeek];
            // The afternoon is always cleared, so only the morning window stays open; "" and ""
            // for the morning closes the whole day.
            foreach (var (parte, valore) in new[] { ("MattinaInizio", inizio), ("MattinaFine", fine), ("PomeriggioInizio", ""), ("PomeriggioFine", "") })
                typeof(Orari).GetProperty(nome + parte).SetValue(Stato.Salone(2706).Orari, valore);
        }

        /// <summary>The first day the salon is open (Tuesday to Saturday), at least that many days from today.</summary>
        public static DateTime Giorno(int tra = 3)
        {
            var giorno = DateTime.Today.AddDays(tra);
            // For example, on a Thursday with tra = 3 the loop moves from Sunday to Monday to
            // Tuesday, five days ahead.
            while (giorno.DayOfWeek == DayOfWeek.Sunday || giorno.DayOfWeek == DayOfWeek.Monday)
                giorno = giorno.AddDays(1);
            return giorno;
        }

        public void Dispose() => S.Dispose();
    }

    /// <summary>Booking with the salon's default order, service → station → day → time → confirmation.</summary>
    public class PrenotaTests
    {
        /// <summary>
        /// Dates are formatted with Italian names so they match the text the app shows, such as
        /// "martedì".
        /// </summary>
        static readonly CultureInfo Italiano = new CultureInfo("it-IT");

        [Fact]
        public void PrenotaUnaPrestazioneDalServizioAllaConferma()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.S.Tap("Taglio uomo");
            Assert.Contains("1 Scelta Per € 15,00 / 00:30", p.S.Run("show"));
            p.S.Tap("Avanti");
            Assert.Contains("QUALSIASI", p.S.WaitPage("PrenotaSceltaPostazione"));
            p.S.Tap("Marco");
            // Waiting for this text checks that the booking window ends 60 days from today.
            p.S.Wait("Puoi prenotare fino a " + DateTime.Today.AddDays(60).ToString("ddd dd MMMM yyyy", Italiano));
            // "D" is the Italian long date pattern used for the day tiles.
            p.S.Tap(giorno.ToString("D", Italiano));
            p.S.Tap("Button: 09:00");
            p.S.Wait("Label: " + giorno.ToString("dddd dd MMMM yyyy", Italiano));
            var fatto = p.S.Tap("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            // Station 1 is the one tapped as Marco; the 30-minute service runs from 09:00 to
            // 09:30.
            Assert.Equal((88, 1, giorno.AddHours(9), giorno.AddHours(9.5)), (prenotazione.ID_Cliente, prenotazione.ID_Postazione, prenotazione.DataOra, prenotazione.DataOraFine));
            Assert.Equal(new[] { 1 }, prenotazione.Prestazioni);
            // The local notification is scheduled one hour before the 09:00 start.
            Assert.Contains($"[notification] #{prenotazione.ID} {giorno:yyyy-MM-dd} 08:00", fatto);
            Assert.Contains($"[calendar] added {giorno:yyyy-MM-dd} 09:00-09:30", fatto);
        }

        [Fact]
        public void DuePrestazioniInsiemeConLaDataDalCalendarioMaiOggi()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.S.Tap("Taglio uomo");
            p.S.Tap("Regolazione barba");
            Assert.Contains("2 Scelte Per € 25,00 / 00:45", p.S.Run("show"));
            // Each service gets its own station prompt; Giulia is offered only for the haircut, so
            // the Luca answer must be valid for both.
            Assert.Contains("[action sheet] Scegli la postazione per Taglio uomo: Marco | Luca | Giulia | Annulla", p.S.Tap("Avanti"));
            Assert.Contains("[action sheet] Scegli la postazione per Regolazione barba: Marco | Luca | Annulla", p.S.Run("answer Luca"));
            p.S.Run("answer Luca");
            // Picking today is refused with an alert, and the calendar stays open, so the next
            // pick passes apri: false.
            Assert.Contains("[alert] Attenzione: Devi selezionare un giorno successivo a quello corrente.", p.ScegliData(DateTime.Today));
            p.S.Run("answer OK");
            p.ScegliData(giorno, apri: false);
            p.S.Tap("Button: 10:00");
            p.S.Wait("Label: Varie");
            p.S.Tap("Button: Conferma");

            var prenotazioni = p.Nuove;
            // The services follow one another: haircut 10:00–10:30, then beard 10:30–10:45, which
            // matches the 45 minutes shown.
            Assert.Equal(new[] { (1, 10.0, 10.5), (3, 10.5, 10.75) },
                prenotazioni.Select(x => (x.Prestazioni.Single(), (x.DataOra - giorno).TotalHours, (x.DataOraFine - giorno).TotalHours)));
            Assert.All(prenotazioni, x => Assert.Equal(2, x.ID_Postazione));
            // The bookings are linked to the package record created last.
            Assert.Equal(p.Stato.PrenotazioniPacchetto.Max(x => x.ID), prenotazioni[0].ID_PrenotazionePacchetto);
        }

        [Fact]
        public void UnPacchettoConLaSuaAggiunta()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.S.Tap("Pacchetto sposo");
            // Before the station step, the package offers its add-on as an extra choice.
            Assert.Contains("[action sheet] Cosa vuoi aggiungere ?: Regolazione barba (10,00 €) | Avanti | Annulla", p.S.Tap("Avanti"));
            p.S.Run("answer Regolazione barba");
            p.ScegliData(giorno);
            p.S.Tap("Button: 09:00");
            p.S.Tap("Button: Conferma");

            var prenotazioni = p.Nuove;
            // Service 6 fills the hour 9–10, and the add-on follows at 10:00–10:15.
            Assert.Equal(new[] { (6, 9.0, 10.0), (3, 10.0, 10.25) },
                prenotazioni.Select(x => (x.Prestazioni.Single(), (x.DataOra - giorno).TotalHours, (x.DataOraFine - giorno).TotalHours)));
            Assert.All(prenotazioni, x => Assert.Equal(1, x.ID_Postazione));
            // Both bookings share a single package ID, and that ID is positive.
            Assert.Single(prenotazioni.Select(x => x.ID_PrenotazionePacchetto).Distinct(), x => x > 0);
        }

        /// <summary>The salon takes bookings until tomorrow only: the package's search for free days ends there.</summary>
        [Fact]
        public void UnPacchettoCercaIGiorniLiberiSoloFinoAllUltimoPrenotabile()
        {
            // Only tomorrow is open, and it is also the last bookable day.
            using var p = new Prova(prima: q => { q.Impostazioni.NGiorniPrenotabili = 1; q.Apri(DateTime.Today.AddDays(1)); });
            p.S.Tap("Pacchetto sposo");
            p.S.Tap("Avanti");
            p.S.Run("answer Avanti");
            // The day list still offers tomorrow, so the search stopped at the last bookable day
            // rather than finding nothing.
            Assert.Contains("Grid: Domani", p.S.Wait("Scegli un'altra data"));
        }

        [Fact]
        public void IServiziPiuUsatiVengonoPrimaPoiIPiuRecenti()
        {
            // A price list without groups, whose seeded history drives the ordering checked below.
            using var s = new Session("listino-senza-gruppi.json");
            s.StartAsCustomer();
            // Taglio uomo booked 3 times long ago, Barba once lately, Colore only in a cancelled booking.
            s.Tap("Nuova prenotazione");
            // [\s\S]* spans line breaks, so the pattern checks only the order of the labels in the
            // page dump.
            Assert.Matches(@"Label: Taglio uomo[\s\S]*Label: Barba[\s\S]*Label: Colore", s.Wait("Label: Più usato"));
            s.Tap("Più recente");
            Assert.Matches(@"Label: Barba[\s\S]*Label: Taglio uomo[\s\S]*Label: Colore", s.Run("show"));
        }

        [Fact]
        public void UnOrarioPresoNelFrattempoFaSceglierneUnAltro()
        {
            using var p = new Prova(prima: q => q.Impostazioni.SceltaPostazioneConFoto = true);
            var giorno = Prova.Giorno();
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            Assert.Contains("Postazione-1-Foto.png", p.S.WaitPage("PrenotaSceltaPostazioneConFoto"));
            p.S.Tap("Marco");
            p.ScegliData(giorno);
            p.S.Tap("Button: 11:00");
            p.S.Wait("Button: Conferma");
            // Another customer takes 11:00 on station 1 directly in the Server's state after the
            // app has shown the slot.
            p.Stato.Prenotazioni.Add(new Prenotazione { ID = 9999, ID_Cliente = 89, ID_Postazione = 1, DataOra = giorno.AddHours(11), DataOraFine = giorno.AddHours(11.5) });

            var rifiuto = p.S.Tap("Button: Conferma");
            Assert.Contains("[alert] Conferma prenotazione: Questo orario è appena stato preso", rifiuto);
            // The loading indicator is closed even when the booking is refused.
            Assert.Contains("[loading] done", rifiuto);
            Assert.DoesNotContain(p.Nuove, x => x.ID_Cliente == 88);
        }

        /// <summary>The salon refuses the booking at the confirmation (the customer was blocked meanwhile): the page says so, and Conferma works again.</summary>
        [Fact]
        public void UnaConfermaRifiutataSiPuoRipetere()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            p.S.Tap("Marco");
            p.ScegliData(giorno);
            p.S.Tap("Button: 11:00");
            p.S.Wait("Button: Conferma");
            // The customer is blocked between choosing the slot and confirming it.
            p.Stato.Cliente(88).Bloccato = true;

            Assert.Contains("[alert] Conferma prenotazione: Invio non riuscito", p.S.Tap("Button: Conferma"));
            p.S.Run("answer OK");
            p.Stato.Cliente(88).Bloccato = false;
            p.S.Tap("Button: Conferma");
            // The retry after unblocking creates exactly one booking, at the chosen time.
            Assert.Equal(giorno.AddHours(11), Assert.Single(p.Nuove).DataOra);
        }

        /// <summary>Of the next three days, one the Server leaves out is not shown and a full one is offered to wait for.</summary>
        [Fact]
        public void IGiorniChiusiNonCompaionoQuelliPieniSonoDaAttendere()
        {
            using var p = new Prova();
            // Today is closed. Tomorrow and the day after open for one hour each, and the booking
            // below fills tomorrow's hour on station 1.
            p.Apri(DateTime.Today, "", "");
            p.Apri(DateTime.Today.AddDays(1), "09:00", "10:00");
            p.Apri(DateTime.Today.AddDays(2), "09:00", "10:00");
            p.Stato.Prenotazioni.Add(new Prenotazione { ID = 9999, ID_Cliente = 89, ID_Postazione = 1, DataOra = DateTime.Today.AddDays(1).AddHours(9), DataOraFine = DateTime.Today.AddDays(1).AddHours(10) });
            p.S.Tap("Rasatura tradizionale");
            p.S.Tap("Avanti");
            var giorni = p.S.Wait("Scegli un'altra data");
            Assert.DoesNotContain("Oggi", giorni);
            // The full day can only be tapped to wait for a free slot.
            Assert.Contains("Grid: Domani, se si libera [tap]", giorni);
            // The day after still has its slot and is starred.
            Assert.Contains("Grid: Dopo domani | ★ [tap]", giorni);
        }
    }
}
