using System;
using System.Linq;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Rating a finished booking (RatingPrenotazione), opened from its notification.</summary>
    public class RatingPrenotazioneTests
    {
        /// <summary>
        /// Opens the notice that asks for a rating: the app schedules it (its id is the booking's, negated) when
        /// the reminders of the next booking are confirmed from the home page; the page rates the last finished one.
        /// </summary>
        static string ApriNotifica(ClienteConPrenotazioni c, Prenotazione prossima)
        {
            c.S.Tap("Prossima prenotazione");
            Assert.Contains($"[notification] #-{prossima.ID} ", c.S.Tap("Button: Conferma"));
            if (Host.Dialogs.AnyOpen)
                c.S.Run("answer Più tardi");
            return c.S.Run("notification -" + prossima.ID) + c.S.Run("show");
        }

        /// <summary>The number of the picker shown under a criterion's label.</summary>
        static int SceltaSotto(string pagina, string criterio) =>
            int.Parse(pagina.Split('\n').First(r => r.EndsWith("Label: " + criterio)).Trim().Split(' ')[0]) + 1;

        [Fact]
        public void RatesTheLastFinishedBooking()
        {
            using var c = new ClienteConPrenotazioni();
            var S = c.S;
            c.Aggiungi(DateTime.Today.AddDays(-9).AddHours(9));
            var ultima = c.Aggiungi(DateTime.Today.AddDays(-2).AddHours(9));
            var prossima = c.Aggiungi(DateTime.Today.AddDays(3).AddHours(15));
            c.Avvia();
            ApriNotifica(c, prossima);
            var pagina = S.Wait(ultima.DataOra.ToString("dd/MM/yyyy") + " 09:00");
            Assert.StartsWith("RatingPrenotazione", pagina);
            Assert.Contains("Label: Colore", pagina);

            S.Run($"pick {SceltaSotto(pagina, "Igiene")} 4");
            S.Run($"pick {SceltaSotto(pagina, "Rispetto degli appuntamenti")} 5");
            S.Run($"pick {SceltaSotto(pagina, "Attenzione alle esigenze del cliente")} 2");
            Assert.Contains("POST ScriviRating", S.Tap("Conferma"));
            Assert.Equal(new int?[] { 4, 5, 0, 2 }, new[] { ultima.RatingIgiene, ultima.RatingRispettoAppuntamenti, ultima.RatingDisponibilitaCortesia, ultima.RatingAttenzioneEsigenzeCliente });
        }

        [Fact]
        public void DecliningSendsMinusOnesAndThenNothingIsLeftToRate()
        {
            using var c = new ClienteConPrenotazioni();
            var p = c.Aggiungi(DateTime.Today.AddDays(-1).AddHours(9));
            var prossima = c.Aggiungi(DateTime.Today.AddDays(3).AddHours(15));
            c.Avvia();
            ApriNotifica(c, prossima);
            c.S.Tap("Annulla");
            Assert.Equal(-1, p.RatingIgiene);
            Assert.Equal(-1, p.RatingAttenzioneEsigenzeCliente);

            // Nothing left to rate: the page leaves for MainPage and sends no rating.
            var dopo = ApriNotifica(c, prossima) + c.S.WaitPage("MainPage");
            Assert.DoesNotContain("ScriviRating", dopo);
        }
    }
}
