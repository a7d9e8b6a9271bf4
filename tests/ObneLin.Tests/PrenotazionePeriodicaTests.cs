using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using ObneLin.Server.Data;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>
    /// Job 7: a recurring booking from the hub's "Prenotazione periodica": service → station → frequency and weekday →
    /// time → period → confirmation. The Server's state is put back as it was at the end.
    /// </summary>
    public sealed class PrenotazionePeriodicaTests : IDisposable
    {
        readonly Session S = new Session();
        readonly string _stato;
        readonly int _ultima;

        public PrenotazionePeriodicaTests()
        {
            _stato = JsonConvert.SerializeObject(Stato);
            _ultima = Stato.Prenotazioni.Max(p => p.ID);
            S.SaveCustomer(88, 1, 2706);
            S.Start();
        }

        State Stato => S.Server.State;
        Prenotazione[] Nuove => Stato.Prenotazioni.Where(p => p.ID > _ultima).OrderBy(p => p.DataOra).ToArray();

        /// <summary>`show` once a line has the text (pages load after they open).</summary>
        string Attendi(string testo)
        {
            for (int volta = 0; volta < 50; volta++)
            {
                var pagina = S.Run("show");
                if (pagina.Contains(testo))
                    return pagina;
                System.Threading.Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("nothing shows \"" + testo + "\"");
        }

        /// <summary>Taps the first element showing the text that takes a tap.</summary>
        string Tocca(string testo) => S.Run("tap " + Attendi(testo).Split('\n')
            .First(r => r.Contains(testo) && (r.Contains("[tap]") || r.Contains("Button: "))).Trim().Split(' ')[0]);

        string Calendario(DateTime giorno) => S.Run("pick " + Attendi("SfCalendar").Split('\n')
            .First(r => r.Contains("SfCalendar")).Trim().Split(' ')[0] + " " + giorno.ToString("yyyy-MM-dd"));

        /// <summary>Up to the period: Taglio uomo with Marco, on Tuesdays (every 14 days unless left as shown), at 10:00.</summary>
        string FinoAlPeriodo(string frequenza = null)
        {
            Tocca("Prenotazione periodica");
            Tocca("Taglio uomo");
            Tocca("Marco");
            var giorni = Attendi("Martedì");
            Assert.DoesNotContain("Lunedì", giorni);
            Assert.DoesNotContain("Domenica", giorni);
            if (frequenza != null)
                Tocca(frequenza);
            Tocca("Martedì");
            var orari = Attendi("10:00");
            Assert.Contains("Button: 09:00", orari);
            Assert.Contains("Button: 12:15", orari);
            Assert.DoesNotContain("12:30", orari);
            Assert.DoesNotContain("13:00", orari);
            Tocca("10:00");
            return Attendi("Riepilogo prenotazione");
        }

        /// <summary>The period from tomorrow for 55 days, then the summary page.</summary>
        string Periodo()
        {
            Calendario(DateTime.Today.AddDays(1));
            Calendario(DateTime.Today.AddDays(55));
            Tocca("Riepilogo prenotazione");
            return Attendi("Conferma prenotazione");
        }

        static DateTime[] Martedi(int passo) => Enumerable.Range(1, 55).Select(d => DateTime.Today.AddDays(d))
            .Where(d => d.DayOfWeek == DayOfWeek.Tuesday).Where((d, i) => i % (passo / 7) == 0).Select(d => d.AddHours(10)).ToArray();

        [Fact]
        public void OgniQuattordiciGiorniIlMartediAlleDieci()
        {
            FinoAlPeriodo("14");
            var riepilogo = Periodo();
            var attese = Martedi(14);
            Assert.Contains("N. " + attese.Length, riepilogo);
            Tocca("Conferma prenotazione");
            var fine = S.Run("show");
            Assert.Contains("Confermate " + attese.Length + " su " + attese.Length + " Prenotazioni!", fine);
            S.Run("answer OK");
            Attendi("Ciao Mario");
            Assert.Equal(attese, Nuove.Select(p => p.DataOra));
            Assert.All(Nuove, p => Assert.True(p.ID_Cliente == 88 && p.ID_Postazione == 1 && p.Tipo == "P" && p.ID_Serie == Nuove[0].ID_Serie
                && p.DataOraFine == p.DataOra.AddMinutes(30) && p.Prestazioni.SequenceEqual(new[] { 1 })));
        }

        /// <summary>The frequency shown as chosen (7) is the one used; a Tuesday already taken on Marco is counted but
        /// not booked.</summary>
        [Fact]
        public void UnMartediGiaPresoSiContaMaNonSiPrenota()
        {
            var attese = Martedi(7);
            var presa = attese[1];
            Stato.Prenotazioni.Add(new Prenotazione { ID = _ultima + 1000, ID_Cliente = 89, ID_Postazione = 1, DataOra = presa.AddMinutes(-15), DataOraFine = presa.AddMinutes(15), Prestazioni = { 3 } });
            FinoAlPeriodo();
            Assert.Contains("N. " + attese.Length, Periodo());
            Tocca("Conferma prenotazione");
            Assert.Contains("Confermate " + (attese.Length - 1) + " su " + attese.Length + " Prenotazioni!", S.Run("show"));
            S.Run("answer OK");
            Assert.Equal(attese.Where(d => d != presa), Nuove.Where(p => p.ID_Cliente == 88).Select(p => p.DataOra));
        }

        [Fact]
        public void IlPeriodoSenzaDateOOltreUnAnnoERifiutato()
        {
            FinoAlPeriodo();
            Tocca("Riepilogo prenotazione");
            Assert.Contains("La data iniziale non può essere precedente a oggi.", S.Run("show"));
            S.Run("answer OK");
            Calendario(DateTime.Today);
            Calendario(DateTime.Today.AddYears(1));
            Tocca("Riepilogo prenotazione");
            Assert.Contains("L'intervallo tra le date non può superare 365 gg", S.Run("show"));
            S.Run("answer OK");
            Assert.StartsWith("DateRange", S.Run("show").TrimStart());
            Assert.Empty(Nuove);
        }

        public void Dispose()
        {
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
}
