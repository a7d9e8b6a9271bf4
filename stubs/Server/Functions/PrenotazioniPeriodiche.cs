// Stand-in for the backend's functions: booking a recurring appointment (weekly hours, count and creation of a series).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class PrenotazioniPeriodiche
    {
        /// <summary>{id}: the salon's weekly opening hours ("HH:mm", "" when closed), or "".</summary>
        public static object LeggiBarbiereOrari(State s, Richiesta r) => (object)s.Salone(r.Int("id"))?.Orari ?? "";

        /// <summary>How many bookings the series has: its days on which the salon is open at that time for the
        /// services' whole length, from today to the booking horizon; taken or not.</summary>
        public static object ContaPossibiliPrenotazioni(State s, Richiesta r)
        {
            var serie = Serie(s, r);
            return (serie == null ? 0 : serie.Value.Inizi.Count).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Books each day of the series whose time is free on the station asked (or on the first capable
        /// one free) → [{ID, DataOra}] of the bookings made, sharing one ID_Serie; a taken day is skipped.</summary>
        public static object CreaPrenotazionePeriodica(State s, Richiesta r)
        {
            var create = new List<object>();
            var cliente = s.Cliente(r.Int("id_cliente"));
            var serie = Serie(s, r);
            if (serie == null || cliente == null || cliente.Bloccato || cliente.ID_Barbiere != serie.Value.Salone.ID)
                return create;
            var (salone, prestazioni, postazioni, durata, inizi) = serie.Value;
            int idSerie = s.Prenotazioni.Select(p => p.ID_Serie).DefaultIfEmpty(0).Max() + 1;
            foreach (var t in inizi)
            {
                var postazione = postazioni.FirstOrDefault(p => s.Libera(salone, p.ID, t, t.AddMinutes(durata)));
                if (postazione == null)
                    continue;
                var prenotazione = new Prenotazione
                {
                    ID = State.NuovoId(s.Prenotazioni, p => p.ID),
                    ID_Cliente = cliente.ID,
                    ID_Postazione = postazione.ID,
                    ID_Disponibilita = s.Slot(postazione.ID, t).ID,
                    DataOra = t,
                    DataOraFine = t.AddMinutes(durata),
                    Prestazioni = prestazioni.Select(p => p.ID).ToList(),
                    Prezzo = prestazioni.Sum(p => p.Prezzo),
                    Caparra = prestazioni.Sum(p => p.Caparra),
                    Note = r["note"] ?? "",
                    Tipo = "P",
                    Creatore = r["creatoda"] ?? "C",
                    ID_Serie = idSerie,
                    CreataIl = DateTime.Now
                };
                s.Prenotazioni.Add(prenotazione);
                create.Add(new { prenotazione.ID, prenotazione.DataOra });
            }
            return create;
        }

        /// <summary>The series a request describes: from the first `giorno` (LUN … DOM) on or after the start, every
        /// `frequenza` days up to the end, at ora:minuti; only the days that can be booked (from now plus the
        /// salon's notice to its horizon) and on which that time and the services' length fall inside the opening
        /// hours. Null when the salon, the services, the dates or the frequency are wrong.</summary>
        static (Salone Salone, List<Prestazione> Prestazioni, List<Postazione> Postazioni, int Durata, List<DateTime> Inizi)? Serie(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id_barbiere"));
            var ids = Richiesta.Ids(r["prestazioni"] ?? r["id_prestazione"]).Distinct().ToList();
            var prestazioni = salone?.Prestazioni.Where(p => ids.Contains(p.ID)).ToList();
            int giorno = Array.IndexOf(new[] { "DOM", "LUN", "MAR", "MER", "GIO", "VEN", "SAB" }, r["giorno"]);
            var inizio = Richiesta.Data(r["inizioanno"], r["iniziomese"], r["iniziogiorno"]);
            var fine = Richiesta.Data(r["fineanno"], r["finemese"], r["finegiorno"]);
            int frequenza = r.Int("frequenza");
            if (salone == null || prestazioni.Count == 0 || prestazioni.Count != ids.Count || giorno < 0 || inizio == null || fine == null || frequenza <= 0)
                return null;
            var ora = new TimeSpan(r.Int("ora"), r.Int("minuti"), 0);
            int durata = State.Durata(salone, prestazioni);
            var postazioni = State.Capaci(salone, ids).Where(p => r.Int("id_postazione") <= 0 || p.ID == r.Int("id_postazione")).ToList();
            var adesso = DateTime.Now;
            var inizi = new List<DateTime>();
            for (var d = inizio.Value.AddDays((giorno - (int)inizio.Value.DayOfWeek + 7) % 7); d <= fine.Value; d = d.AddDays(frequenza))
            {
                var t = d + ora;
                if (State.Prenotabile(salone, d, adesso) && t >= adesso.AddMinutes(salone.Impostazioni.NMinutiPreavviso)
                    && State.Aperture(salone, d).Any(a => t >= a.Inizio && t.AddMinutes(durata) <= a.Fine))
                    inizi.Add(t);
            }
            return (salone, prestazioni, postazioni, durata, inizi);
        }
    }
}
