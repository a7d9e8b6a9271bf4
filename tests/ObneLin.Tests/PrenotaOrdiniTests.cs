using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ObneLin.Helpers;
using ObneLin.Server.Data;
using ObneLin.Server.Functions;
using Prism;
using Prism.Navigation;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// Issue 7: the salon's other booking orders (the order is the salon's setting, changed in the Server's state
    /// before the booking starts), the waiting list and the live reload of an open time list.
    /// </summary>
    public class PrenotaOrdiniTests
    {
        static readonly CultureInfo Italiano = new CultureInfo("it-IT");

        /// <summary>A booking session with the salon's order; the order the app holds is read again next time.</summary>
        sealed class ProvaOrdine : IDisposable
        {
            public readonly Prova P;

            public ProvaOrdine(string ordine)
            {
                App.OrdinePrenotazione = null;
                P = new Prova(salone: i => i.OrdinePrenotazione = ordine);
            }

            public void Dispose()
            {
                P.Dispose();
                App.OrdinePrenotazione = null;
            }
        }

        /// <summary>Calls a Server function as the app's call would.</summary>
        static string Chiama(State stato, string funzione, string corpo)
        {
            lock (stato)
                return (string)Registry.Funzioni[funzione](stato, new Richiesta(corpo));
        }

        [Fact]
        public void COQUCHOR_ServizioGiornoPostazioneOra()
        {
            using var o = new ProvaOrdine("COQUCHOR");
            var p = o.P;
            var giorno = Prova.Giorno();
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            Assert.True(p.InPagina("PrenotaData"));
            p.Tocca(giorno.ToString("D", Italiano));
            Assert.True(p.InPagina("PrenotaSceltaPostazione"));
            p.Tocca("Giulia");
            p.Tocca("Button: 11:00");
            p.Tocca("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((3, giorno.AddHours(11)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        [Fact]
        public void CHCOQUOR_PostazioneServizioGiornoOra()
        {
            using var o = new ProvaOrdine("CHCOQUOR");
            var p = o.P;
            var giorno = Prova.Giorno();
            // The new booking of GestionePrenotazioni in this order opens the station choice first.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                var navigazione = (INavigationService)typeof(PrismApplicationBase)
                    .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p.S.Phone.App);
                App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                await navigazione.NavigateAsync("PrenotaSceltaPostazione", new NavigationParameters
                {
                    { "ID_ClienteCheStaPrenotando", App.ID_Cliente }, { "Nome_ClienteCheStaPrenotando", App.NomeCliente }, { "Periodica", false },
                    { "elencoPP", new ObservableCollection<Models.Postazione>(App.ElencoPostazioni) }, { "SceltaPostazione", true }
                });
            });
            Assert.True(p.InPagina("PrenotaSceltaPostazione"));
            p.Tocca("Luca");
            Assert.True(p.InPagina("Prenota"));
            // No multiple choice in this order: the service goes on at once.
            p.Tocca("Taglio uomo");
            Assert.True(p.InPagina("PrenotaData"));
            p.Tocca(giorno.ToString("D", Italiano));
            p.Tocca("Button: 09:30");
            p.Tocca("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((2, giorno.AddHours(9.5)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        [Fact]
        public void COQU_PostazionePerGiornoPoiOra()
        {
            using var o = new ProvaOrdine("COQU");
            var p = o.P;
            var giorno = Prova.Giorno();
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            Assert.True(p.InPagina("PrenotaQuando"));
            var elenco = p.Attendi("Altra data");
            Assert.Contains("Luca | " + giorno.ToString("ddd dd/MM", Italiano), elenco);
            p.Tocca("Luca | " + giorno.ToString("ddd dd/MM", Italiano));
            p.Tocca("Button: 16:00");
            Assert.True(p.InPagina("PrenotaConferma"));
            p.Tocca("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((2, giorno.AddHours(16)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        [Fact]
        public void COQU2_TreGiorniADestraEIndietro()
        {
            using var o = new ProvaOrdine("COQU2");
            var p = o.P;
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            Assert.True(p.InPagina("PrenotaQuando2"));
            var oggi = p.Attendi("Dopodomani");
            Assert.DoesNotContain("Button: <<", oggi);
            p.Tocca("Button: >>");
            var dopo = p.Attendi(DateTime.Today.AddDays(3).ToString("ddd dd/MM", Italiano));
            Assert.Contains("Button: <<", dopo);
            Assert.DoesNotContain("Label: Oggi", dopo);
            p.Tocca("Button: <<");
            Assert.DoesNotContain("Button: <<", p.Attendi("Label: Oggi"));
            // The first free time of the three days.
            p.Tocca("Button: 09:00");
            Assert.True(p.InPagina("PrenotaConferma"));
            p.Tocca("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            var primo = Enumerable.Range(0, 3).Select(n => DateTime.Today.AddDays(n))
                .First(d => d.DayOfWeek != DayOfWeek.Sunday && d.DayOfWeek != DayOfWeek.Monday && d.AddHours(9) > DateTime.Now.AddHours(1));
            Assert.Equal(primo.AddHours(9), prenotazione.DataOra);
        }

        [Fact]
        public void COQU4_UnGiornoInPiuInFondoEOraDelGiornoDellaRiga()
        {
            using var o = new ProvaOrdine("COQU4");
            var p = o.P;
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            Assert.True(p.InPagina("PrenotaQuando4"));
            var lista = p.Attendi("CollectionView: 9 items");
            p.S.Run("swipe " + lista.Split('\n').First(r => r.Contains("CollectionView: 9 items")).Trim().Split(' ')[0] + " left");
            var giorno = DateTime.Today.AddDays(3);
            p.Attendi("CollectionView: 12 items");
            // The last card (Giulia, the day added) and its 12:00.
            var righe = p.Attendi("Giulia | " + giorno.ToString("ddd dd/MM", Italiano)).Split('\n').ToList();
            var carta = righe.FindLastIndex(r => r.Contains("Giulia | " + giorno.ToString("ddd dd/MM", Italiano)));
            var ora = righe.Skip(carta).First(r => r.Contains("Button: 12:00")).Trim().Split(' ')[0];
            p.S.Run("tap " + ora);
            Assert.True(p.InPagina("PrenotaConferma"));
            Assert.Contains(giorno.ToString("dddd dd MMMM yyyy", Italiano), p.Mostra());
            p.Tocca("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((3, giorno.AddHours(12)), (prenotazione.ID_Postazione, prenotazione.DataOra));
        }

        [Fact]
        public void ListaDAttesa_SegnataQuandoUnaCancellazioneLiberaLOra()
        {
            using var o = new ProvaOrdine("");
            var p = o.P;
            var giorno = Prova.Giorno();
            // Anna holds 10:00 on Marco, the only station for the shave.
            Assert.StartsWith("OK|", Chiama(p.Stato, "CreaPrenotazione", "{\"id_cliente\":\"89\",\"prestazioni\":\"4\",\"id_disponibilita\":\""
                + p.Stato.Slot(1, giorno.AddHours(10)).ID + "\"}"));
            var anna = p.Nuove.Single();
            p.Tocca("Rasatura tradizionale");
            p.Tocca("Avanti");
            p.ScegliData(giorno);
            p.Tocca("Non trovi l'ora che cerchi?");
            Assert.True(p.InPagina("PopUpSeSiLibera"));
            Assert.Contains("Button: Tutte", p.Mostra());
            Assert.Contains("[alert] Avvisami se si libera: 10:00", p.Tocca("Button: 10:00"));
            p.S.Run("answer OK");

            var richiesta = Assert.Single(p.Stato.RichiesteSeSiLibera);
            Assert.Equal((88, 4, null), (richiesta.ID_Cliente, richiesta.ID_Prestazione, richiesta.DataOraLiberata));
            Assert.Contains(p.Stato.Slot(1, giorno.AddHours(10)).ID, richiesta.ID_Disponibilita);

            // A booking of another time does not free it; cancelling Anna's does.
            Assert.StartsWith("OK|", Chiama(p.Stato, "CreaPrenotazione", "{\"id_cliente\":\"89\",\"prestazioni\":\"4\",\"id_disponibilita\":\""
                + p.Stato.Slot(1, giorno.AddHours(15)).ID + "\"}"));
            Assert.Equal("OK", Chiama(p.Stato, "CancellaPrenotazione", "{\"id\":\"" + p.Nuove.Last().ID + "\",\"tipo\":\"C\"}"));
            Assert.Null(richiesta.DataOraLiberata);
            Assert.Equal("OK", Chiama(p.Stato, "CancellaPrenotazione", "{\"id\":\"" + anna.ID + "\",\"tipo\":\"C\"}"));
            Assert.NotNull(richiesta.DataOraLiberata);
            Assert.Equal(p.Stato.Slot(1, giorno.AddHours(10)).ID, richiesta.ID_DisponibilitaLiberata);
            Assert.Equal("KO", Chiama(p.Stato, "CancellaPrenotazione", "{\"id\":\"" + anna.ID + "\",\"tipo\":\"C\"}"));
        }

        [Fact]
        public void UnaPrenotazioneAltroveRicaricaLaListaAperta()
        {
            using var o = new ProvaOrdine("");
            var p = o.P;
            // The salon's GUID, as the login saves it, names the day's channel.
            App.GUID_Barbiere = p.Stato.Salone(2706).GUID;
            var giorno = Prova.Giorno();
            p.Tocca("Rasatura tradizionale");
            p.Tocca("Avanti");
            p.ScegliData(giorno);
            Assert.Contains("Button: 09:00", p.Attendi("Button: 09:00"));
            // The page has joined the day's channel once its connection shows green.
            System.Threading.Thread.Sleep(1500);

            Assert.StartsWith("OK|", Chiama(p.Stato, "CreaPrenotazione", "{\"id_cliente\":\"89\",\"prestazioni\":\"4\",\"id_disponibilita\":\""
                + p.Stato.Slot(1, giorno.AddHours(9)).ID + "\"}"));
            for (int volta = 0; volta < 30 && p.Mostra().Contains("Button: 09:00"); volta++)
                System.Threading.Thread.Sleep(100);
            var orari = p.Mostra();
            Assert.DoesNotContain("Button: 09:00", orari);
            Assert.Contains("Button: 09:30", orari);
        }
    }
}
