using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using ObneLin.Helpers;
using ObneLin.Server.Data;
using Prism;
using Prism.Navigation;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// A customer's session on the booking pages (issue 6). The booking starts as the "new booking" of the
    /// hub and of GestionePrenotazioni.DoAdd does (the customer may book, the salon's order, Prenota with the
    /// customer); the Server's state is put back as it was at the end.
    /// </summary>
    sealed class Prova : IDisposable
    {
        public readonly Session S = new Session();
        readonly string _stato, _nome;
        public readonly int UltimaPrenotazione;

        /// <param name="salone">changes to the salon's settings, made before the booking starts</param>
        public Prova(int idCliente = 88, int idNeutro = 1, string nome = "Mario Rossi", Action<Impostazioni> salone = null)
        {
            _stato = JsonConvert.SerializeObject(Stato);
            salone?.Invoke(Impostazioni);
            UltimaPrenotazione = Stato.Prenotazioni.Max(p => p.ID);
            _nome = nome;
            S.SaveCustomer(idCliente, idNeutro, 2706);
            S.Start();
            NuovaPrenotazione();
        }

        /// <summary>What the hub's "new booking" does for the customer that the login left in App.</summary>
        public void NuovaPrenotazione()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                var navigazione = (INavigationService)typeof(PrismApplicationBase)
                    .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(S.Phone.App);
                App.NomeCliente = _nome;
                if (await LeggiInformazioniMancanti.PossoPrenotare())
                {
                    if (string.IsNullOrEmpty(App.OrdinePrenotazione))
                        App.OrdinePrenotazione = await LeggiInformazioniMancanti.LeggiOrdinePrenotazione();
                    await navigazione.NavigateAsync("Prenota", new NavigationParameters
                        { { "ID_ClienteCheStaPrenotando", App.ID_Cliente }, { "Nome_ClienteCheStaPrenotando", App.NomeCliente }, { "Periodica", false } });
                }
            });
            S.Run("show");
        }

        public State Stato => S.Server.State;
        public Impostazioni Impostazioni => Stato.Salone(2706).Impostazioni;
        public Prenotazione[] Nuove => Stato.Prenotazioni.Where(p => p.ID > UltimaPrenotazione).OrderBy(p => p.ID).ToArray();

        public string Mostra() => S.Run("show");

        /// <summary>`show` once a line has the text (waiting a little for a list still loading: the day search
        /// goes on after its page opens).</summary>
        public string Attendi(string testo, Func<string, bool> adatta = null)
        {
            for (int volta = 0; volta < 30; volta++)
            {
                var pagina = Mostra();
                if (pagina.Split('\n').Any(r => r.Contains(testo) && (adatta == null || adatta(r))))
                    return pagina;
                System.Threading.Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("nothing shows \"" + testo + "\"");
        }

        /// <summary>Whether the page on top is the one named (waiting a little for it).</summary>
        public bool InPagina(string nome)
        {
            try
            {
                Attendi(nome, r => r.TrimEnd() == nome);
                return true;
            }
            catch (Xunit.Sdk.XunitException)
            {
                return false;
            }
        }

        string Numero(string testo, Func<string, bool> adatta) =>
            Attendi(testo, adatta).Split('\n').First(r => r.Contains(testo) && adatta(r)).Trim().Split(' ')[0];

        /// <summary>Taps the first element showing the text that takes a tap (a button, a chip, a row).</summary>
        public string Tocca(string testo) => S.Run("tap " + Numero(testo, r => r.Contains("[tap]") || r.Contains("Button: ")));

        /// <summary>"Scegli un'altra data", then the day on the calendar.</summary>
        public string ScegliData(DateTime giorno, bool apri = true)
        {
            if (apri)
                Tocca("Scegli un'altra data");
            return S.Run("pick " + Numero("SfCalendar", r => true) + " " + giorno.ToString("yyyy-MM-dd"));
        }

        /// <summary>The first day the salon is open (Tuesday to Saturday), at least that many days from today.</summary>
        public static DateTime Giorno(int tra = 3)
        {
            var giorno = DateTime.Today.AddDays(tra);
            while (giorno.DayOfWeek == DayOfWeek.Sunday || giorno.DayOfWeek == DayOfWeek.Monday)
                giorno = giorno.AddDays(1);
            return giorno;
        }

        public void Dispose()
        {
            // A dialog left open would keep its page's method waiting into the next test.
            for (int volta = 0; volta < 5 && Host.Dialogs.AnyOpen; volta++)
                S.Run("answer cancel");
            var prima = JsonConvert.DeserializeObject<State>(_stato);
            foreach (var lista in typeof(State).GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType)))
            {
                var attuale = (IList)lista.GetValue(Stato);
                attuale.Clear();
                foreach (var elemento in (IList)lista.GetValue(prima))
                    attuale.Add(elemento);
            }
            S.Dispose();
        }
    }

    /// <summary>Job 1: booking with the salon's default order, service → station → day → time → confirmation.</summary>
    public class PrenotaTests
    {
        static readonly CultureInfo Italiano = new CultureInfo("it-IT");

        [Fact]
        public void PrenotaUnaPrestazioneDalServizioAllaConferma()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.Tocca("Taglio uomo");
            Assert.Contains("1 Scelta Per € 15,00 / 00:30", p.Mostra());
            p.Tocca("Avanti");
            Assert.True(p.InPagina("PrenotaSceltaPostazione"));
            Assert.Contains("QUALSIASI", p.Mostra());
            p.Tocca("Marco");
            var giorni = p.Mostra();
            Assert.Contains("Puoi prenotare fino a " + DateTime.Today.AddDays(60).ToString("ddd dd MMMM yyyy", Italiano), giorni);
            p.Tocca(giorno.ToString("D", Italiano));
            p.Tocca("Button: 09:00");
            Assert.True(p.InPagina("PrenotaConferma"));
            Assert.Contains("Label: " + giorno.ToString("dddd dd MMMM yyyy", Italiano), p.Mostra());
            var fatto = p.Tocca("Button: Conferma");

            var prenotazione = Assert.Single(p.Nuove);
            Assert.Equal((88, 1, giorno.AddHours(9), giorno.AddHours(9.5)), (prenotazione.ID_Cliente, prenotazione.ID_Postazione, prenotazione.DataOra, prenotazione.DataOraFine));
            Assert.Equal(new[] { 1 }, prenotazione.Prestazioni);
            Assert.Contains($"[notification] #{prenotazione.ID} {giorno:yyyy-MM-dd} 08:00", fatto);
            Assert.Contains($"[calendar] added {giorno:yyyy-MM-dd} 09:00-09:30", fatto);
        }

        [Fact]
        public void UnOrarioPresoNonEPiuOffertoSullUnicaPostazione()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.Tocca("Rasatura tradizionale");
            p.Tocca("Avanti");
            // Only Marco does it: no station to choose.
            Assert.True(p.InPagina("PrenotaData"));
            p.ScegliData(giorno);
            p.Tocca("Button: 09:00");
            p.Tocca("Button: Conferma");
            Assert.Single(p.Nuove);

            p.NuovaPrenotazione();
            p.Tocca("Rasatura tradizionale");
            p.Tocca("Avanti");
            p.ScegliData(giorno);
            var orari = p.Mostra();
            Assert.DoesNotContain("Button: 09:00", orari);
            Assert.DoesNotContain("Button: 09:15", orari);
            Assert.Contains("Button: 09:30", orari);
        }

        [Fact]
        public void DuePrestazioniInsiemeConLaDataDalCalendarioMaiOggi()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.Tocca("Taglio uomo");
            p.Tocca("Regolazione barba");
            Assert.Contains("2 Scelte Per € 25,00 / 00:45", p.Mostra());
            Assert.Contains("[action sheet] Scegli la postazione per Taglio uomo: Marco | Luca | Giulia | Annulla", p.Tocca("Avanti"));
            Assert.Contains("[action sheet] Scegli la postazione per Regolazione barba: Marco | Luca | Annulla", p.S.Run("answer Luca"));
            p.S.Run("answer Luca");
            Assert.Contains("[alert] Attenzione: Devi selezionare un giorno successivo a quello corrente.", p.ScegliData(DateTime.Today));
            p.S.Run("answer OK");
            p.ScegliData(giorno, apri: false);
            p.Tocca("Button: 10:00");
            Assert.Contains("Label: Varie", p.Mostra());
            p.Tocca("Button: Conferma");

            var prenotazioni = p.Nuove;
            Assert.Equal(new[] { (1, 10.0, 10.5), (3, 10.5, 10.75) },
                prenotazioni.Select(x => (x.Prestazioni.Single(), (x.DataOra - giorno).TotalHours, (x.DataOraFine - giorno).TotalHours)));
            Assert.All(prenotazioni, x => Assert.Equal(2, x.ID_Postazione));
            Assert.Equal(p.Stato.PrenotazioniPacchetto.Max(x => x.ID), prenotazioni[0].ID_PrenotazionePacchetto);
        }

        [Fact]
        public void UnPacchettoConLaSuaAggiunta()
        {
            using var p = new Prova();
            var giorno = Prova.Giorno();
            p.Tocca("Pacchetto sposo");
            Assert.Contains("[action sheet] Cosa vuoi aggiungere ?: Regolazione barba (10,00 €) | Avanti | Annulla", p.Tocca("Avanti"));
            p.S.Run("answer Regolazione barba");
            p.ScegliData(giorno);
            p.Tocca("Button: 09:00");
            p.Tocca("Button: Conferma");

            var prenotazioni = p.Nuove;
            Assert.Equal(new[] { (6, 9.0, 10.0), (3, 10.0, 10.25) },
                prenotazioni.Select(x => (x.Prestazioni.Single(), (x.DataOra - giorno).TotalHours, (x.DataOraFine - giorno).TotalHours)));
            Assert.All(prenotazioni, x => Assert.Equal(1, x.ID_Postazione));
            Assert.Single(prenotazioni.Select(x => x.ID_PrenotazionePacchetto).Distinct(), x => x > 0);
        }

        [Fact]
        public void UnOrarioPresoNelFrattempoFaSceglierneUnAltro()
        {
            using var p = new Prova();
            p.Impostazioni.SceltaPostazioneConFoto = true;
            var giorno = Prova.Giorno();
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            Assert.True(p.InPagina("PrenotaSceltaPostazioneConFoto"));
            Assert.Contains("Postazione-1-Foto.png", p.Mostra());
            p.Tocca("Marco");
            p.ScegliData(giorno);
            p.Tocca("Button: 11:00");
            p.Stato.Prenotazioni.Add(new Prenotazione { ID = 9999, ID_Cliente = 89, ID_Postazione = 1, DataOra = giorno.AddHours(11), DataOraFine = giorno.AddHours(11.5) });

            var rifiuto = p.Tocca("Button: Conferma");
            Assert.Contains("[alert] Conferma prenotazione: Questo orario è appena stato preso", rifiuto);
            Assert.Contains("[loading] done", rifiuto);
            Assert.DoesNotContain(p.Nuove, x => x.ID_Cliente == 88);
        }

        [Fact]
        public void SoloOrariDaAdessoInPoiEFinoAllUltimoGiornoPrenotabile()
        {
            using var p = new Prova();
            var adesso = DateTime.Now;
            if (adesso.Hour >= 22)
                return;
            var oggi = new[] { "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" }[(int)adesso.DayOfWeek];
            foreach (var (parte, valore) in new[] { ("MattinaInizio", "00:00"), ("MattinaFine", "23:59"), ("PomeriggioInizio", ""), ("PomeriggioFine", "") })
                typeof(Orari).GetProperty(oggi + parte).SetValue(p.Stato.Salone(2706).Orari, valore);
            p.Tocca("Taglio uomo");
            p.Tocca("Avanti");
            p.Tocca("Marco");
            p.Tocca("Oggi");
            // From now plus the salon's 60 minutes' notice, in steps of 15 minutes (the next step if a
            // minute has passed meanwhile).
            var primo = adesso.Date.AddMinutes(Math.Ceiling(Math.Floor((adesso - adesso.Date).TotalMinutes) / 15 + 4) * 15);
            var orari = p.Mostra().Split('\n').Where(r => r.Contains("Button: ")).Select(r => r.Substring(r.IndexOf("Button: ") + 8).Trim()).ToList();
            Assert.Contains(orari.First(), new[] { primo.ToString("HH:mm"), primo.AddMinutes(15).ToString("HH:mm") });

            p.Tocca("Scegli un'altra data");
            p.ScegliData(Prova.Giorno(61));
            Assert.Contains("Nessuna disponibilità", p.Mostra());
        }

        [Fact]
        public void IGiorniChiusiNonCompaionoQuelliPieniSonoDaAttendere()
        {
            using var p = new Prova();
            var orari = p.Stato.Salone(2706).Orari;
            void Apri(DateTime giorno, string inizio, string fine)
            {
                var nome = new[] { "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" }[(int)giorno.DayOfWeek];
                foreach (var (parte, valore) in new[] { ("MattinaInizio", inizio), ("MattinaFine", fine), ("PomeriggioInizio", ""), ("PomeriggioFine", "") })
                    typeof(Orari).GetProperty(nome + parte).SetValue(orari, valore);
            }
            Apri(DateTime.Today, "", "");
            Apri(DateTime.Today.AddDays(1), "09:00", "10:00");
            Apri(DateTime.Today.AddDays(2), "09:00", "10:00");
            p.Stato.Prenotazioni.Add(new Prenotazione { ID = 9999, ID_Cliente = 89, ID_Postazione = 1, DataOra = DateTime.Today.AddDays(1).AddHours(9), DataOraFine = DateTime.Today.AddDays(1).AddHours(10) });
            p.Tocca("Rasatura tradizionale");
            p.Tocca("Avanti");
            var giorni = p.Attendi("Scegli un'altra data");
            Assert.DoesNotContain("Oggi", giorni);
            Assert.Contains("Grid: Domani, se si libera [tap]", giorni);
            Assert.Contains("Grid: Dopo domani | ★ [tap]", giorni);
        }
    }
}
