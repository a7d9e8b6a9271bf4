// Stand-in for the backend's functions: the customer's bookings (list, cancel, rate).
using System;
using System.Collections.Generic;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class MiePrenotazioni
    {
        #region Cliente

        /// <summary>{id_cliente, iniziogiorno/mese/anno, finegiorno/mese/anno}: the customer's active
        /// bookings whose day is in the range, by time.</summary>
        public static object ListaPrenotazioni(State s, Richiesta r)
        {
            var inizio = Richiesta.Data(r["inizioanno"], r["iniziomese"], r["iniziogiorno"]);
            var fine = Richiesta.Data(r["fineanno"], r["finemese"], r["finegiorno"]);
            if (inizio == null || fine == null)
                return "KO";
            return s.Prenotazioni
                .Where(p => p.ID_Cliente == r.Int("id_cliente") && p.Stato == "A" && p.DataOra.Date >= inizio && p.DataOra.Date <= fine)
                .OrderBy(p => p.DataOra)
                .Select(p => InChiaro(s, p, DateTime.Now)).ToList();
        }

        /// <summary>{id, tipo}: cancels a booking the customer may still cancel → "OK", else "KO".</summary>
        public static object CancellaPrenotazione(State s, Richiesta r)
        {
            var p = s.Prenotazioni.FirstOrDefault(x => x.ID == r.Int("id") && x.Stato == "A");
            return Cancella(s, p == null ? new List<Prenotazione>() : new List<Prenotazione> { p }, r["tipo"] ?? "C");
        }

        /// <summary>{id}: cancels every active booking of the package → "OK", else "KO".</summary>
        public static object CancellaPrenotazioniInPacchetto(State s, Richiesta r)
        {
            int pacchetto = r.Int("id");
            return Cancella(s, s.Prenotazioni.Where(x => pacchetto > 0 && x.ID_PrenotazionePacchetto == pacchetto && x.Stato == "A").ToList(), "C");
        }

        /// <summary>{id, ratingbarbiere…×4}: stores the four ratings of the booking (-1 = declined) → "OK".</summary>
        public static object ScriviRating(State s, Richiesta r)
        {
            var p = s.Prenotazioni.FirstOrDefault(x => x.ID == r.Int("id") && x.Stato == "A");
            if (p == null)
                return "Prenotazione non trovata";
            p.RatingIgiene = r.Int("ratingbarbiereigiene");
            p.RatingRispettoAppuntamenti = r.Int("ratingbarbiererispettoappuntamenti");
            p.RatingDisponibilitaCortesia = r.Int("ratingbarbieredisponibilitacortesia");
            p.RatingAttenzioneEsigenzeCliente = r.Int("ratingbarbiereattenzioneesigenzecliente");
            return "OK";
        }

        #endregion

        /// <summary>Cancels all the bookings, or none when one is missing or locked; the waiting requests they free are marked
        /// and the day's channel is told ("CP").</summary>
        static string Cancella(State s, List<Prenotazione> prenotazioni, string cancellataDa)
        {
            if (prenotazioni.Count == 0 || prenotazioni.Any(p => Bloccata(s, p, DateTime.Now)))
                return "KO";
            foreach (var p in prenotazioni)
            {
                p.Stato = "C";
                p.CancellataDa = cancellataDa;
                var salone = s.SaloneDelCliente(p.ID_Cliente);
                s.SegnaLiberate(salone, p);
                s.AvvisaCanale(salone, p, "CP");
            }
            return "OK";
        }

        /// <summary>A booking is locked when the salon made it or once it starts within the salon's notice time (as the home page's
        /// ProssimaPrenotazioneCliente says).</summary>
        static bool Bloccata(State s, Prenotazione p, DateTime adesso) =>
            p.Creatore == "B" || p.DataOra < adesso.AddMinutes(s.SaloneDelCliente(p.ID_Cliente)?.Impostazioni.NMinutiPreavviso ?? 0);

        /// <summary>The booking as the app's PrenotazioneInChiaro.</summary>
        internal static object InChiaro(State s, Prenotazione p, DateTime adesso)
        {
            var salone = s.SaloneDelCliente(p.ID_Cliente);
            var prestazioni = p.Prestazioni.Select(id => salone?.Prestazioni.FirstOrDefault(x => x.ID == id)).Where(x => x != null).ToList();
            return new
            {
                p.ID,
                ID_Pacchetto = p.ID_PrenotazionePacchetto,
                p.DataOra,
                p.DataOraFine,
                Prestazione = string.Join(", ", prestazioni.Select(x => x.Descrizione)),
                Postazione = salone?.Postazioni.FirstOrDefault(x => x.ID == p.ID_Postazione)?.Descrizione ?? "",
                p.Note,
                Immagine = prestazioni.FirstOrDefault()?.Immagine ?? "",
                Locked = Bloccata(s, p, adesso)
            };
        }
    }
}
