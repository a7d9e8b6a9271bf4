using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObneLin.Server.Data;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// Issue 8: a customer of salon 2706 of their own with their own bookings, so the seed stays as it
    /// is for the other tests; the app started as that customer.
    /// </summary>
    sealed class ClienteConPrenotazioni : IDisposable
    {
        static int _ultimo = 8800;
        public readonly Session S = new Session();
        public readonly Cliente Cliente;

        public ClienteConPrenotazioni()
        {
            Cliente = new Cliente { ID = ++_ultimo, ID_Barbiere = 2706, Descrizione = "Prova" };
            lock (S.Server.State) S.Server.State.Clienti.Add(Cliente);
            S.SaveCustomer(Cliente.ID, 1, 2706);
            S.Start();
        }

        public State Stato => S.Server.State;

        /// <summary>A booking of this customer, days from today at that hour (a station and a service of the seed).</summary>
        public Prenotazione Aggiungi(DateTime inizio, int pacchetto = 0, int minuti = 30)
        {
            lock (Stato)
            {
                var p = new Prenotazione
                {
                    ID = State.NuovoId(Stato.Prenotazioni, x => x.ID), ID_Cliente = Cliente.ID, ID_Postazione = 3, DataOra = inizio,
                    DataOraFine = inizio.AddMinutes(minuti), Prestazioni = new List<int> { 5 }, Note = "Prova " + inizio.Hour, ID_PrenotazionePacchetto = pacchetto
                };
                Stato.Prenotazioni.Add(p);
                return p;
            }
        }

        /// <summary>Opens a page by name, as the app's own navigation does.</summary>
        public string Apri(string pagina, NavigationParameters parametri = null)
        {
            var navigazione = (INavigationService)typeof(Prism.PrismApplicationBase)
                .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(S.Phone.App);
            Device.BeginInvokeOnMainThread(() => navigazione.NavigateAsync(pagina, parametri ?? new NavigationParameters()));
            return S.Run("show") + S.Run("show");
        }

        public string Run(string comando) => S.Run(comando);

        public void Dispose()
        {
            lock (Stato)
            {
                Stato.Prenotazioni.RemoveAll(p => p.ID_Cliente == Cliente.ID);
                Stato.Clienti.Remove(Cliente);
            }
            S.Dispose();
        }
    }

    /// <summary>Issue 8: my bookings (GestionePrenotazioni): list, refresh, cancel one, a package or all.</summary>
    public class GestionePrenotazioniTests
    {
        static readonly DateTime Oggi = DateTime.Today;

        [Fact]
        public void FutureByDefaultPastOnTheChipAndRefreshRereads()
        {
            using var c = new ClienteConPrenotazioni();
            c.Aggiungi(Oggi.AddDays(5).AddHours(10));
            c.Aggiungi(Oggi.AddDays(-5).AddHours(9));
            var futuro = c.Apri("/GestionePrenotazioni", new NavigationParameters { { "IsVisiblePrenota", true } });
            Assert.Contains("Label: Colore", futuro);
            Assert.Contains("Label: Prova 10", futuro);
            Assert.Contains("Label: Giulia", futuro);
            Assert.Contains("Label: 10:00", futuro);
            Assert.DoesNotContain("Prova 9", futuro);
            Assert.DoesNotContain("Cancella tutte", futuro);

            var passato = c.Run("tap Passato") + c.Run("show");
            Assert.Contains($"\"inizioanno\":\"{Oggi.AddYears(-1).Year}\"", passato);
            Assert.Contains("Label: Prova 9", passato);
            Assert.DoesNotContain("Prova 10", passato);

            c.Aggiungi(Oggi.AddDays(-3).AddHours(8));
            var aggiornato = c.Run("refresh") + c.Run("show");
            Assert.Contains("Label: Prova 8", aggiornato);
            Assert.Contains("Cancella tutte le prenotazioni", aggiornato);
        }

        [Fact]
        public void BlockedCustomerCannotStartABooking()
        {
            using var c = new ClienteConPrenotazioni();
            c.Cliente.Bloccato = true;
            c.Apri("/GestionePrenotazioni", new NavigationParameters { { "IsVisiblePrenota", true } });
            var pagina = c.Run("show");
            var piu = pagina.Split('\n').Last(r => r.Contains("Image: [tap]")).Trim().Split(' ')[0];
            Assert.Contains("[alert] Nuova prenotazione", c.Run("tap " + piu));
            c.Run("answer OK");
            Assert.DoesNotContain("Image: [tap]", c.Run("show"));
        }

        [Fact]
        public void CancellingOneFreesItAndRemovesItsReminders()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(Oggi.AddDays(6).AddHours(11));
            c.Apri("DettaglioPrenotazione", new NavigationParameters { { "Scheda", InChiaro(p) } });
            c.Run("tap Conferma");
            c.Run("answer Più tardi");

            c.Apri("/GestionePrenotazioni");
            Assert.Contains("[alert] Cancellazione", c.Run("tap Prova 11"));
            c.Run("answer No");
            Assert.Equal("A", p.Stato);
            c.Run("tap Prova 11");
            var cancellata = c.Run("answer Sì");
            Assert.Equal("C", p.Stato);
            Assert.Contains($"[notification cancelled] #{p.ID}", cancellata);
            Assert.Contains($"[notification cancelled] #-{p.ID}", cancellata);
            Assert.Contains("[calendar] deleted", cancellata);
            // The list is read again while the cancellation is in flight (its RefreshView follows
            // IsWaiting), so the cancelled row may stay until the next pull.
            Assert.Contains("Nessuna prenotazione", c.Run("refresh") + c.Run("show"));
        }

        [Fact]
        public void LockedBookingIsRefusedAndAPackageIsCancelledWhole()
        {
            using var c = new ClienteConPrenotazioni();
            var vicina = c.Aggiungi(DateTime.Now.AddMinutes(30));
            vicina.Note = "Tra mezz'ora";
            var prima = c.Aggiungi(Oggi.AddDays(4).AddHours(16), pacchetto: 77);
            var seconda = c.Aggiungi(Oggi.AddDays(4).AddHours(17), pacchetto: 77);
            c.Apri("/GestionePrenotazioni");

            var rifiuto = c.Run("tap Tra mezz'ora");
            Assert.Contains("[alert] Cancellazione: Questa prenotazione non si può più cancellare", rifiuto);
            c.Run("answer OK");
            Assert.Equal("A", vicina.Stato);

            c.Run("tap Prova 16");
            var pacchetto = c.Run("answer Sì");
            Assert.Contains("POST CancellaPrenotazioniInPacchetto {\"id\":\"77\"} -> OK", pacchetto);
            Assert.Equal(new[] { "C", "C" }, new[] { prima.Stato, seconda.Stato });
        }

        [Fact]
        public void CancelAllCancelsEveryCancellableBooking()
        {
            using var c = new ClienteConPrenotazioni();
            var prenotazioni = new[] { c.Aggiungi(Oggi.AddDays(8).AddHours(9)), c.Aggiungi(Oggi.AddDays(9).AddHours(9)) };
            c.Apri("/GestionePrenotazioni");
            Assert.Contains("[alert] Cancellazione", c.Run("tap Cancella tutte le prenotazioni"));
            c.Run("answer Sì");
            Assert.All(prenotazioni, p => Assert.Equal("C", p.Stato));
        }

        internal static Models.PrenotazioneInChiaro InChiaro(Prenotazione p) => new Models.PrenotazioneInChiaro
        {
            ID = p.ID, DataOra = p.DataOra, DataOraFine = p.DataOraFine, Prestazione = "Colore", Postazione = "Giulia", Note = p.Note
        };
    }
}
