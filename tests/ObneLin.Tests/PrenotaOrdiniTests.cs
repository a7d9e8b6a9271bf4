using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// The salon's other booking orders (the order is the salon's setting, changed in the Server's state
    /// before the booking starts), the waiting list and the live reload of an open time list.
    /// </summary>
    public class PrenotaOrdiniTests
    {
        static readonly CultureInfo Italiano = new CultureInfo("it-IT");

        static Prova Ordine(string ordine, bool accedi = false) => new Prova(prima: q => q.Impostazioni.OrdinePrenotazione = ordine, accedi: accedi);

        /// <summary>Anna (customer 89) books the service at that time on the station from her own phone: the request
        /// the app sends, from another device. The Server tells the day's channel.</summary>
        static void PrenotaAnna(Prova p, int postazione, DateTime quando, int prestazione)
        {
            var corpo = JsonConvert.SerializeObject(new Dictionary<string, string>
                { { "id_cliente", "89" }, { "prestazioni", prestazione.ToString() }, { "id_disponibilita", p.Stato.Slot(postazione, quando).ID.ToString() } });
            using var client = new HttpClient();
            var risposta = client.PostAsync("https://functions.example/api/CreaPrenotazione", new StringContent(corpo, Encoding.UTF8, "application/json"))
                .Result.Content.ReadAsStringAsync().Result;
            Assert.StartsWith("OK|", risposta);
        }

        /// <summary>`show` until the part of the page that parte picks no longer has the text.</summary>
        static string Sparisce(Prova p, string testo, Func<string, string> parte)
        {
            var pagina = p.S.Run("show");
            for (int volta = 0; volta < 50 && parte(pagina).Contains(testo); volta++)
            {
                System.Threading.Thread.Sleep(100);
                pagina = p.S.Run("show");
            }
            Assert.DoesNotContain(testo, parte(pagina));
            return pagina;
        }

        [Fact]
        public void COQUCHOR_ServizioGiornoPostazioneOra()
        {
            using var p = Ordine("COQUCHOR");
            var giorno = Prova.Giorno();
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            p.S.WaitPage("PrenotaData");
            p.S.Tap(giorno.ToString("D", Italiano));
            p.S.WaitPage("PrenotaSceltaPostazione");
            p.S.Tap("Giulia");
            p.S.Tap("Button: 11:00");
            p.S.Tap("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((3, giorno.AddHours(11)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        /// <summary>The home page's booking asks the station first.</summary>
        [Fact]
        public void CHCOQUOR_PostazioneServizioGiornoOra()
        {
            using var p = Ordine("CHCOQUOR");
            var giorno = Prova.Giorno();
            p.S.WaitPage("PrenotaSceltaPostazione");
            p.S.Tap("Luca");
            p.S.WaitPage("Prenota");
            // No multiple choice in this order: the service goes on at once.
            p.S.Tap("Taglio uomo");
            p.S.WaitPage("PrenotaData");
            p.S.Tap(giorno.ToString("D", Italiano));
            p.S.Tap("Button: 09:30");
            p.S.Tap("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((2, giorno.AddHours(9.5)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        [Fact]
        public void COQU_PostazionePerGiornoPoiOra()
        {
            using var p = Ordine("COQU");
            var giorno = Prova.Giorno();
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            p.S.WaitPage("PrenotaQuando");
            p.S.Tap("Luca | " + giorno.ToString("ddd dd/MM", Italiano));
            p.S.Tap("Button: 16:00");
            p.S.WaitPage("PrenotaConferma");
            p.S.Tap("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((2, giorno.AddHours(16)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        [Fact]
        public void COQU2_TreGiorniADestraEIndietro()
        {
            using var p = Ordine("COQU2");
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            Assert.DoesNotContain("Button: <<", p.S.Wait("Dopodomani"));
            p.S.Tap("Button: >>");
            var dopo = p.S.Wait(DateTime.Today.AddDays(3).ToString("ddd dd/MM", Italiano));
            Assert.Contains("Button: <<", dopo);
            Assert.DoesNotContain("Label: Oggi", dopo);
            p.S.Tap("Button: <<");
            Assert.DoesNotContain("Button: <<", p.S.Wait("Label: Oggi"));
            // The first free time of the three days.
            p.S.Tap("Button: 09:00");
            p.S.WaitPage("PrenotaConferma");
            p.S.Tap("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            var primo = Enumerable.Range(0, 3).Select(n => DateTime.Today.AddDays(n))
                .First(d => d.DayOfWeek != DayOfWeek.Sunday && d.DayOfWeek != DayOfWeek.Monday && d.AddHours(9) > DateTime.Now.AddHours(1));
            Assert.Equal(primo.AddHours(9), prenotazione.DataOra);
        }

        /// <summary>A time another customer just took leaves the open cards; a day added at the bottom books at its row's day.</summary>
        [Fact]
        public void COQU4_UnOrarioPresoSparisceEUnGiornoInPiuInFondo()
        {
            using var p = Ordine("COQU4", accedi: true);
            var domani = DateTime.Today.AddDays(1);
            var giorno = DateTime.Today.AddDays(3);
            p.Apri(domani);
            p.Apri(giorno);
            p.S.Tap("Taglio uomo");
            p.S.Tap("Avanti");
            // A card: its item "Station | day" and its lines up to the next item.
            string Carta(string pagina, string intestazione) => string.Join("\n", pagina.Split('\n')
                .SkipWhile(r => !r.Contains(intestazione)).Skip(1).TakeWhile(r => !r.Contains("item: ")));
            var giulia = "item: Giulia | Domani";
            Assert.Contains("Button: 12:00", Carta(p.S.Wait("CollectionView: 9 items"), giulia));
            // The page has joined the days' channels once its connection shows green.
            System.Threading.Thread.Sleep(1500);
            PrenotaAnna(p, 3, domani.AddHours(12), 1);
            var lista = Sparisce(p, "Button: 12:00", pagina => Carta(pagina, giulia));
            Assert.Contains("Button: 11:30", Carta(lista, giulia));

            p.S.Run("swipe " + Session.Number(lista, "CollectionView: 9 items") + " left");
            p.S.Wait("CollectionView: 12 items");
            // The last card (Giulia, the day added) and its 12:00.
            var aggiunta = "item: Giulia | " + giorno.ToString("ddd dd/MM", Italiano);
            p.S.Run("tap " + Session.Number(Carta(p.S.Wait(aggiunta), aggiunta), "Button: 12:00"));
            Assert.Contains(giorno.ToString("dddd dd MMMM yyyy", Italiano), p.S.WaitPage("PrenotaConferma"));
            p.S.Tap("Button: Conferma");

            var prenotazione = p.Nuove.Single(x => x.ID_Cliente == 88);
            Assert.Equal((3, giorno.AddHours(12)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        /// <summary>The waiting list, visited twice, offers one "Tutte"; the app sends the customer, the service and the slots.</summary>
        [Fact]
        public void ListaDAttesa_RegistraIlClienteLaPrestazioneELOra()
        {
            using var p = Ordine("");
            var giorno = Prova.Giorno();
            // Anna holds 10:00 on Marco, the only station for the shave.
            p.Stato.Prenotazioni.Add(new Prenotazione { ID = 9999, ID_Cliente = 89, ID_Postazione = 1, DataOra = giorno.AddHours(10), DataOraFine = giorno.AddHours(10.5), Prestazioni = { 4 } });
            p.S.Tap("Rasatura tradizionale");
            p.S.Tap("Avanti");
            p.ScegliData(giorno);
            for (int visita = 0; visita < 2; visita++)
            {
                if (visita > 0)
                    p.S.Run("back");
                p.S.Tap("Non trovi l'ora che cerchi?");
                Assert.Single(p.S.WaitPage("PopUpSeSiLibera").Split('\n'), r => r.Contains("Button: Tutte"));
            }
            Assert.Contains("[alert] Avvisami se si libera: 10:00", p.S.Tap("Button: 10:00"));
            p.S.Run("answer OK");

            var richiesta = Assert.Single(p.Stato.RichiesteSeSiLibera);
            Assert.Equal((88, 4), (richiesta.ID_Cliente, richiesta.ID_Prestazione));
            Assert.Contains(p.Stato.Slot(1, giorno.AddHours(10)).ID, richiesta.ID_Disponibilita);
        }

        [Fact]
        public void UnaPrenotazioneAltroveRicaricaLaListaAperta()
        {
            using var p = Ordine("", accedi: true);
            var giorno = Prova.Giorno();
            p.S.Tap("Rasatura tradizionale");
            p.S.Tap("Avanti");
            p.ScegliData(giorno);
            p.S.Wait("Button: 09:00");
            // The page has joined the day's channel once its connection shows green.
            System.Threading.Thread.Sleep(1500);

            PrenotaAnna(p, 1, giorno.AddHours(9), 4);
            Assert.Contains("Button: 09:30", Sparisce(p, "Button: 09:00", pagina => pagina));
        }
    }
}
