using System;
using System.Linq;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>The home page (menu, shortcuts, next booking) and the notifications prompt.</summary>
    public class MainPageTests
    {
        [Fact]
        public void SavedCustomerSeesMenuShortcutsAndNextBooking()
        {
            using var s = new Session();
            s.StartAsCustomer();
            var page = s.Wait("Prossime prenotazioni:");
            Assert.StartsWith("MainPage", page);
            Assert.Contains("Label: Ciao Mario Rossi", page);
            var prossima = s.Server.State.Prenotazioni.Where(p => p.ID_Cliente == 88 && p.Stato == "A" && p.DataOra >= DateTime.Now).OrderBy(p => p.DataOra).ToList();
            Assert.Contains("Prossima prenotazione: " + prossima[0].DataOra.ToString("dddd d MMMM, HH:mm", new System.Globalization.CultureInfo("it-IT")), page);
            Assert.Contains("Prossime prenotazioni: " + prossima.Count, page);
            foreach (var voce in new[] { "Listino", "Nuova prenotazione", "Prenotazione periodica", "Le mie prenotazioni", "Articoli", "I miei ordini",
                "I miei documenti", "Carte regalo", "Abbonamenti", "Premi", "Galleria", "Bacheca", "Chat bot", "Ti ascoltiamo", "Fatta da noi" })
                Assert.Contains("Grid: " + voce + " [tap]", page);
            Assert.Contains("StackLayout: Carte regalo [tap]", page);
            Assert.DoesNotContain("premio da ritirare", page);

            // A menu entry opens its page; going back returns to the same home page.
            s.Open("Galleria", "Galleria");
            s.Run("back");
            s.WaitPage("MainPage");
        }

        [Fact]
        public void NotificationsOffAskFirstAndTheReturnFromSettingsRestartsOnce()
        {
            using var s = new Session();
            s.SaveCustomer(88, 1, 2706);
            Environment.SetEnvironmentVariable("OBNELIN_NOTIFICATIONS", "off");
            try
            {
                s.Start();
                s.WaitPage("PopUpAttivaNotifiche");
                Assert.Contains("[settings] opened", s.Tap("Vai alle impostazioni"));

                // Back from the settings with notifications on: the start runs again, straight to the home page.
                s.Run("sleep");
                Environment.SetEnvironmentVariable("OBNELIN_NOTIFICATIONS", null);
                Assert.Contains("[licence]", s.Run("resume"));
                s.WaitPage("MainPage");
                // The start that ran again added no second push handler: a push shows once.
                Assert.Single(s.Run("push Promo|Sconto del 10% oggi").Split('\n'), r => r.StartsWith("[toast]"));
                s.Run("answer OK");
                s.Run("sleep");
                Assert.DoesNotContain("[licence]", s.Run("resume"));

                // Started again with notifications off: carrying on without them opens the home page.
                Environment.SetEnvironmentVariable("OBNELIN_NOTIFICATIONS", "off");
                s.Start();
                s.Tap("Continua senza notifiche");
                s.WaitPage("MainPage");
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNELIN_NOTIFICATIONS", null);
            }
        }
    }
}
