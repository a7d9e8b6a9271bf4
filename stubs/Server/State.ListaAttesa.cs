// Stand-in for the backend's database: the waiting list ("if a slot frees up") and the salon's live day channels.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ObneLin.Server.Data
{
    public partial class State
    {
        public List<RichiestaSeSiLibera> RichiesteSeSiLibera { get; set; } = new List<RichiestaSeSiLibera>();

        /// <summary>Sends (channel, sender, text) to the members of a live channel; set by the server that hosts the channels.</summary>
        [JsonIgnore] public Action<string, string, string> InviaAlCanale { get; set; }

        /// <summary>Tells the salon's day channel "&lt;GUID&gt;|yyyyMMdd" that the booking was made ("NP") or cancelled ("CP"),
        /// in the name of its customer's account (whose own device ignores it).</summary>
        public void AvvisaCanale(Salone salone, Prenotazione prenotazione, string tipologia) =>
            InviaAlCanale?.Invoke(salone.GUID + "|" + prenotazione.DataOra.ToString("yyyyMMdd"),
                ClienteNeutro(Cliente(prenotazione.ID_Cliente)?.ID_ClienteNeutro ?? 0)?.GUID ?? "",
                JsonConvert.SerializeObject(new { TipologiaItem = tipologia }));

        /// <summary>After a booking is cancelled: every open request of that salon for a slot of the same station whose
        /// service the cancelled booking was blocking, and that is now free for the service's whole length, is marked freed.</summary>
        public void SegnaLiberate(Salone salone, Prenotazione cancellata)
        {
            foreach (var richiesta in RichiesteSeSiLibera.Where(r => r.DataOraLiberata == null))
            {
                var prestazione = salone.Prestazioni.FirstOrDefault(p => p.ID == richiesta.ID_Prestazione);
                if (prestazione == null)
                    continue;
                int durata = Durata(salone, new[] { prestazione });
                var liberato = richiesta.ID_Disponibilita.Select(id => Disponibilita.FirstOrDefault(d => d.ID == id))
                    .FirstOrDefault(d => d != null && d.ID_Postazione == cancellata.ID_Postazione
                        && d.DataOra < cancellata.DataOraFine && cancellata.DataOra < d.DataOra.AddMinutes(durata)
                        && Libera(salone, d.ID_Postazione, d.DataOra, d.DataOra.AddMinutes(durata)));
                if (liberato == null)
                    continue;
                richiesta.DataOraLiberata = DateTime.Now;
                richiesta.ID_DisponibilitaLiberata = liberato.ID;
                ObneLin.Server.StandInServer.Log($"waiting request {richiesta.ID} of customer {richiesta.ID_Cliente}: slot {liberato.ID} freed");
            }
        }
    }

    /// <summary>A customer's request to be told when one of the slots (start-slot IDs) frees up for the service.</summary>
    public class RichiestaSeSiLibera
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_Prestazione { get; set; }
        public List<int> ID_Disponibilita { get; set; } = new List<int>();
        public DateTime CreataIl { get; set; }
        /// <summary>When a cancellation freed one of the slots, and which; null while waiting.</summary>
        public DateTime? DataOraLiberata { get; set; }
        public int ID_DisponibilitaLiberata { get; set; }
    }
}
