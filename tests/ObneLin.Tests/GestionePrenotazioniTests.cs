/*
 * Builds, for each test, a fresh customer of salon 2706 whose bookings are written straight into
 * the Server's State, then starts the app as that customer. The tests work the My bookings list
 * and the home page's next-booking entry: future and past lists, refresh, the block on new
 * bookings, and cancelling one booking, a package or all. They also check the reminders and
 * calendar event removed with a cancelled booking. Bookings are found on screen by their note,
 * "Prova" plus the start hour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// A customer of salon 2706 of their own with their own bookings in the Server's State
    /// (Session puts the State back at the end); the app started as that customer by Avvia.
    /// </summary>
    sealed class ClienteConPrenotazioni : IDisposable
    {
        /// <summary>
        /// Shared by all instances, so each new customer gets the next id, starting at 8801.
        /// </summary>
        static int _ultimo = 8800;
        public readonly Session S = new Session();
        public readonly Cliente Cliente;

        public ClienteConPrenotazioni()
        {
            Cliente = new Cliente { ID = ++_ultimo, ID_Barbiere = 2706, Descrizione = "Prova" };
            // Locked on the State object, as Aggiungi does, while the list changes.
            lock (S.Server.State) S.Server.State.Clienti.Add(Cliente);
        }

        /// <summary>A booking of this customer at that time (a station and a service of the seed).</summary>
        public Prenotazione Aggiungi(DateTime inizio, int pacchetto = 0, int minuti = 30)
        {
            var stato = S.Server.State;
            lock (stato)
            {
                // Station 3 and service 5 come from the seed; the note, such as Prova 10 for a
                // 10:00 start, is what the tests tap and wait for.
                var p = new Prenotazione
                {
                    ID = State.NuovoId(stato.Prenotazioni, x => x.ID), ID_Cliente = Cliente.ID, ID_Postazione = 3, DataOra = inizio,
                    DataOraFine = inizio.AddMinutes(minuti), Prestazioni = new List<int> { 5 }, Note = "Prova " + inizio.Hour, ID_PrenotazionePacchetto = pacchetto
                };
                stato.Prenotazioni.Add(p);
                return p;
            }
        }

        /// <summary>Starts the app with this customer saved and waits for the home page.</summary>
        public string Avvia() => S.StartAsCustomer(Cliente.ID);

        public void Dispose() => S.Dispose();
    }

    /// <summary>My bookings (GestionePrenotazioni): list, refresh, cancel one, a package or all.</summary>
    public class GestionePrenotazioniTests
    {
        static readonly DateTime Oggi = DateTime.Today;

        /// <summary>Starts the app and opens My bookings from the home page.</summary>
        static Session Apri(ClienteConPrenotazioni c)
        {
            c.Avvia();
            c.S.Open("Le mie prenotazioni", "GestionePrenotazioni");
            return c.S;
        }

        [Fact]
        public void FutureByDefaultPastOnTheChipAndRefreshRereads()
        {
            using var c = new ClienteConPrenotazioni();
            c.Aggiungi(Oggi.AddDays(5).AddHours(10));
            c.Aggiungi(Oggi.AddDays(-5).AddHours(9));
            var S = Apri(c);
            // The default list holds only the future booking, with the seed's Colore and Giulia
            // labels, and no cancel-all button.
            var futuro = S.Wait("Label: Prova 10");
            Assert.Contains("Label: Colore", futuro);
            Assert.Contains("Label: Giulia", futuro);
            Assert.Contains("Label: 10:00", futuro);
            Assert.DoesNotContain("Prova 9", futuro);
            Assert.DoesNotContain("Cancella tutte", futuro);

            // The Passato chip asks for bookings from last year on, as inizioanno in the logged
            // request shows.
            var passato = S.Run("tap Passato") + S.Wait("Label: Prova 9");
            Assert.Contains($"\"inizioanno\":\"{Oggi.AddYears(-1).Year}\"", passato);
            Assert.DoesNotContain("Prova 10", passato);

            // A booking added after start appears only once refresh rereads the list, which now
            // also shows the cancel-all button.
            c.Aggiungi(Oggi.AddDays(-3).AddHours(8));
            S.Run("refresh");
            Assert.Contains("Cancella tutte le prenotazioni", S.Wait("Label: Prova 8"));
        }

        [Fact]
        public void BlockedCustomerCannotStartABooking()
        {
            using var c = new ClienteConPrenotazioni();
            c.Cliente.Bloccato = true;
            c.Avvia();
            Assert.Contains("[alert] Nuova prenotazione", c.S.Tap("Nuova prenotazione"));
            c.S.Run("answer OK");
            Assert.StartsWith("MainPage", c.S.Run("show"));
        }

        [Fact]
        public void CancellingOneRemovesItsRemindersAndHomeShowsTheNextOne()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(Oggi.AddDays(6).AddHours(11));
            var dopo = c.Aggiungi(Oggi.AddDays(7).AddHours(12));
            var S = c.S;
            c.Avvia();
            // Confirming the next booking first sets its reminders and calendar event, so the
            // cancellation below has something to remove; Più tardi answers the review alert.
            S.Tap("Prossima prenotazione");
            S.Tap("Conferma");
            S.Run("answer Più tardi");
            S.Wait("Prossime prenotazioni: 2");

            S.Open("Le mie prenotazioni", "GestionePrenotazioni");
            S.Wait("Prova 11");
            Assert.Contains("[alert] Cancellazione", S.Run("tap Prova 11"));
            // No sends nothing; Sì posts the cancellation and removes both notifications, under
            // the booking's id and its negated id, together with the calendar event.
            Assert.DoesNotContain("CancellaPrenotazione", S.Run("answer No"));
            S.Run("tap Prova 11");
            var cancellata = S.Run("answer Sì");
            Assert.Contains($"POST CancellaPrenotazione {{\"id\":\"{p.ID}\"", cancellata);
            Assert.Contains($"[notification cancelled] #{p.ID}", cancellata);
            Assert.Contains($"[notification cancelled] #-{p.ID}", cancellata);
            Assert.Contains("[calendar] deleted", cancellata);

            S.Run("back");
            var home = S.Wait("Prossime prenotazioni: 1");
            // The home page now names the later booking in Italian long form: weekday, day, month
            // and time.
            Assert.Contains("Prossima prenotazione: " + dopo.DataOra.ToString("dddd d MMMM, HH:mm", new CultureInfo("it-IT")), home);
        }

        [Fact]
        public void LockedBookingIsRefusedAndAPackageIsCancelledWhole()
        {
            using var c = new ClienteConPrenotazioni();
            // Half an hour from now is too close to cancel; the new note replaces Prova so the row
            // can be tapped by it.
            c.Aggiungi(DateTime.Now.AddMinutes(30)).Note = "Tra mezz'ora";
            c.Aggiungi(Oggi.AddDays(4).AddHours(16), pacchetto: 77);
            c.Aggiungi(Oggi.AddDays(4).AddHours(17), pacchetto: 77);
            var S = Apri(c);
            S.Wait("Tra mezz'ora");
            Assert.Contains("[alert] Cancellazione: Questa prenotazione non si può più cancellare", S.Run("tap Tra mezz'ora"));
            Assert.DoesNotContain("POST Cancella", S.Run("answer OK"));

            // Tapping either booking of package 77 cancels the whole package with one request.
            S.Run("tap Prova 16");
            Assert.Contains("POST CancellaPrenotazioniInPacchetto {\"id\":\"77\"} -> OK", S.Run("answer Sì"));
        }

        [Fact]
        public void CancelAllCancelsEveryCancellableBooking()
        {
            using var c = new ClienteConPrenotazioni();
            var prenotazioni = new[] { c.Aggiungi(Oggi.AddDays(8).AddHours(9)), c.Aggiungi(Oggi.AddDays(9).AddHours(9)) };
            var S = Apri(c);
            Assert.Contains("[alert] Cancellazione", S.Tap("Cancella tutte le prenotazioni"));
            S.Run("answer Sì");
            // These Prenotazione objects are the ones held in the State, so their Stato shows the
            // server's change; C marks a cancelled booking.
            Assert.All(prenotazioni, p => Assert.Equal("C", p.Stato));
        }
    }
}
