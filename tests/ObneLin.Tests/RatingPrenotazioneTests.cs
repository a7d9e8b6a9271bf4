using System;
using System.Linq;
using Plugin.LocalNotification;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Issue 8: rating a finished booking (RatingPrenotazione), opened from its notification.</summary>
    public class RatingPrenotazioneTests
    {
        /// <summary>The notice a booking schedules to ask for a rating (its id is the booking's, negated).</summary>
        static string ApriNotifica(ClienteConPrenotazioni c, int idPrenotazione)
        {
            LocalNotificationCenter.Current.Show(new NotificationRequest { NotificationId = -idPrenotazione, Title = "Valuta la prestazione" });
            return c.Run("notification -" + idPrenotazione) + c.Run("show");
        }

        /// <summary>The number of the picker shown under a criterion's label.</summary>
        static int SceltaSotto(string pagina, string criterio) =>
            int.Parse(pagina.Split('\n').First(r => r.EndsWith("Label: " + criterio)).Trim().Split(' ')[0]) + 1;

        [Fact]
        public void RatesTheLastFinishedBooking()
        {
            using var c = new ClienteConPrenotazioni();
            c.Aggiungi(DateTime.Today.AddDays(-9).AddHours(9));
            var ultima = c.Aggiungi(DateTime.Today.AddDays(-2).AddHours(9));
            var pagina = ApriNotifica(c, ultima.ID);
            Assert.StartsWith("RatingPrenotazione", pagina.Split('\n').First(r => r.StartsWith("Rating")));
            Assert.Contains("Label: Colore", pagina);
            Assert.Contains(ultima.DataOra.ToString("dd/MM/yyyy") + " 09:00", pagina);

            c.Run($"pick {SceltaSotto(pagina, "Igiene")} 4");
            c.Run($"pick {SceltaSotto(pagina, "Rispetto degli appuntamenti")} 5");
            c.Run($"pick {SceltaSotto(pagina, "Attenzione alle esigenze del cliente")} 2");
            Assert.Contains("POST ScriviRating", c.Run("tap Conferma"));
            Assert.Equal(new int?[] { 4, 5, 0, 2 }, new[] { ultima.RatingIgiene, ultima.RatingRispettoAppuntamenti, ultima.RatingDisponibilitaCortesia, ultima.RatingAttenzioneEsigenzeCliente });
        }

        [Fact]
        public void DecliningSendsMinusOnesAndThenNothingIsLeftToRate()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(DateTime.Today.AddDays(-1).AddHours(9));
            ApriNotifica(c, p.ID);
            c.Run("tap Annulla");
            Assert.Equal(-1, p.RatingIgiene);
            Assert.Equal(-1, p.RatingAttenzioneEsigenzeCliente);

            // Nothing left to rate: the page leaves for MainPage and sends no rating.
            var dopo = ApriNotifica(c, p.ID);
            Assert.DoesNotContain("ScriviRating", dopo);
            Assert.Contains("\nMainPage\n", "\n" + dopo);
        }
    }
}
