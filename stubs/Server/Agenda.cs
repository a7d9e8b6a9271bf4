// Stand-in for the backend's database: the salon's agenda, from which the booking functions compute their answers
// (opening hours minus bookings, per station, in steps of the salon's slot size).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObneLin.Server.Data
{
    public partial class State
    {
        public Salone SaloneDellaPrestazione(int idPrestazione) => Saloni.FirstOrDefault(s => s.Prestazioni.Any(p => p.ID == idPrestazione));

        /// <summary>The opening spans of a day (morning, afternoon); a half with no valid "HH:mm" pair is closed.</summary>
        public static List<(DateTime Inizio, DateTime Fine)> Aperture(Salone salone, DateTime giorno)
        {
            string prefisso = new[] { "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" }[(int)giorno.DayOfWeek];
            var aperture = new List<(DateTime, DateTime)>();
            foreach (var parte in new[] { "Mattina", "Pomeriggio" })
            {
                var inizio = (string)typeof(Orari).GetProperty(prefisso + parte + "Inizio").GetValue(salone.Orari);
                var fine = (string)typeof(Orari).GetProperty(prefisso + parte + "Fine").GetValue(salone.Orari);
                if (TimeSpan.TryParse(inizio, CultureInfo.InvariantCulture, out var i) && TimeSpan.TryParse(fine, CultureInfo.InvariantCulture, out var f) && f > i)
                    aperture.Add((giorno.Date + i, giorno.Date + f));
            }
            return aperture;
        }

        /// <summary>The salon's slot size in minutes.</summary>
        public static int Granulo(Salone salone) => Math.Max(1, salone.Impostazioni.NMinutiFasciaOraria);

        /// <summary>Minutes the services take together; services of no length take one slot.</summary>
        public static int Durata(Salone salone, IEnumerable<Prestazione> prestazioni)
        {
            int minuti = prestazioni.Sum(p => p.NMinuti);
            return minuti > 0 ? minuti : Granulo(salone);
        }

        /// <summary>From today to the salon's booking horizon.</summary>
        public static bool Prenotabile(Salone salone, DateTime giorno, DateTime adesso) =>
            giorno.Date >= adesso.Date && giorno.Date <= adesso.Date.AddDays(salone.Impostazioni.NGiorniPrenotabili);

        /// <summary>The stations that can do every one of the services, in their order.</summary>
        public static List<Postazione> Capaci(Salone salone, ICollection<int> idPrestazioni) =>
            salone.Postazioni.Where(p => idPrestazioni.All(p.Prestazioni.Contains)).OrderBy(p => p.NProg).ToList();

        /// <summary>The starts of a day: each span's start plus whole slots, while one slot still fits.</summary>
        public static IEnumerable<DateTime> Inizi(Salone salone, DateTime giorno)
        {
            int granulo = Granulo(salone);
            foreach (var (inizio, fine) in Aperture(salone, giorno))
                for (var t = inizio; t.AddMinutes(granulo) <= fine; t = t.AddMinutes(granulo))
                    yield return t;
        }

        IEnumerable<Prenotazione> Attive(int idPostazione) => Prenotazioni.Where(p => p.Stato == "A" && p.ID_Postazione == idPostazione);

        public bool Occupata(int idPostazione, DateTime inizio, DateTime fine) => Attive(idPostazione).Any(p => p.DataOra < fine && inizio < p.DataOraFine);

        static bool DentroOrario(Salone salone, DateTime inizio, DateTime fine) => Aperture(salone, inizio).Any(a => inizio >= a.Inizio && fine <= a.Fine);

        /// <summary>Free from start to end: inside one opening span, with no booking on the station.</summary>
        public bool Libera(Salone salone, int idPostazione, DateTime inizio, DateTime fine) =>
            DentroOrario(salone, inizio, fine) && !Occupata(idPostazione, inizio, fine);

        /// <summary>Minutes from a start to the station's next booking or the end of the span.</summary>
        public int MinutiLiberi(Salone salone, int idPostazione, DateTime inizio)
        {
            var fine = Aperture(salone, inizio).Where(a => inizio >= a.Inizio && inizio < a.Fine).Select(a => a.Fine).DefaultIfEmpty(inizio).First();
            var prossima = Attive(idPostazione).Where(p => p.DataOra >= inizio && p.DataOra < fine).Select(p => p.DataOra).DefaultIfEmpty(fine).Min();
            return (int)(prossima - inizio).TotalMinutes;
        }

        /// <summary>A start can be booked from now plus the salon's notice, and within the hours asked (0 = any).</summary>
        static bool Offribile(Salone salone, DateTime t, DateTime adesso, int orarioMin, int orarioMax) =>
            t >= adesso.AddMinutes(salone.Impostazioni.NMinutiPreavviso) && (orarioMin <= 0 || orarioMax <= 0 || (t.Hour >= orarioMin && t.Hour <= orarioMax));

        /// <summary>The free starts of a day for services of that length, each with the stations free then.</summary>
        public List<(DateTime Inizio, List<Postazione> Postazioni)> FasceLibere(Salone salone, List<Postazione> postazioni, DateTime giorno, int durata,
            DateTime adesso, int orarioMin = 0, int orarioMax = 0)
        {
            var fasce = new List<(DateTime, List<Postazione>)>();
            if (!Prenotabile(salone, giorno, adesso))
                return fasce;
            foreach (var t in Inizi(salone, giorno).Where(t => Offribile(salone, t, adesso, orarioMin, orarioMax)))
            {
                var libere = postazioni.Where(p => Libera(salone, p.ID, t, t.AddMinutes(durata))).ToList();
                if (libere.Count > 0)
                    fasce.Add((t, libere));
            }
            return fasce;
        }

        /// <summary>The starts inside opening hours where every station is taken by a booking.</summary>
        public List<(DateTime Inizio, List<Postazione> Postazioni)> FasceOccupate(Salone salone, List<Postazione> postazioni, DateTime giorno, int durata,
            DateTime adesso, int orarioMin = 0, int orarioMax = 0)
        {
            var fasce = new List<(DateTime, List<Postazione>)>();
            if (!Prenotabile(salone, giorno, adesso) || postazioni.Count == 0)
                return fasce;
            foreach (var t in Inizi(salone, giorno).Where(t => Offribile(salone, t, adesso, orarioMin, orarioMax)))
                if (DentroOrario(salone, t, t.AddMinutes(durata)) && postazioni.All(p => Occupata(p.ID, t, t.AddMinutes(durata))))
                    fasce.Add((t, postazioni));
            return fasce;
        }

        /// <summary>How many slots the stations have that day, booked or not, from now on and within the horizon.</summary>
        public static int ContaGranuli(Salone salone, List<Postazione> postazioni, DateTime giorno, DateTime adesso) =>
            Prenotabile(salone, giorno, adesso) ? postazioni.Count * Inizi(salone, giorno).Count(t => t >= adesso) : 0;
    }
}
