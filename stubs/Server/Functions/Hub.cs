// Stand-in for the backend's functions: what the app's home page reads (the customer, the next bookings).
using System;
using System.Globalization;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Hub
    {
        /// <summary>{id}: the per-salon customer as the app's Cliente, null when unknown.</summary>
        public static object LeggiDatiCliente(State s, Richiesta r)
        {
            var c = s.Cliente(r.Int("id"));
            if (c == null)
                return null;
            return new { c.ID, c.Descrizione, c.Bloccato, c.Rating, c.GUID, c.NCellulare, c.Colore };
        }

        /// <summary>{id_cliente, giorno, mese, anno, ora, minuti[, senzarating=X]}: the customer's active bookings from that
        /// moment on, soonest first; with senzarating, those already over and not yet rated, latest first (PrenotazioneInChiaro[]).</summary>
        public static object ProssimaPrenotazioneCliente(State s, Richiesta r)
        {
            var salone = s.SaloneDelCliente(r.Int("id_cliente"));
            if (salone == null)
                return new object[0];
            var ora = Momento(r);
            var attive = s.Prenotazioni.Where(p => p.ID_Cliente == r.Int("id_cliente") && p.Stato == "A");
            var scelte = r["senzarating"] == "X"
                ? attive.Where(p => p.DataOraFine <= ora && p.RatingIgiene == null).OrderByDescending(p => p.DataOra)
                : attive.Where(p => p.DataOra >= ora).OrderBy(p => p.DataOra);
            return scelte.Select(p => MiePrenotazioni.InChiaro(s, p, ora)).ToList();
        }

        /// <summary>{id_cliente, giorno, mese, anno, ora, minuti}: how many active bookings the customer has from that moment on.</summary>
        public static object ContaProssimePrenotazioni(State s, Richiesta r)
        {
            var ora = Momento(r);
            return s.Prenotazioni.Count(p => p.ID_Cliente == r.Int("id_cliente") && p.Stato == "A" && p.DataOra >= ora)
                .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The moment the app sends (giorno, mese, anno, ora, minuti), else the server's clock.</summary>
        static DateTime Momento(Richiesta r) => Richiesta.Data(r["anno"], r["mese"], r["giorno"], r["ora"], r["minuti"]) ?? DateTime.Now;
    }
}
