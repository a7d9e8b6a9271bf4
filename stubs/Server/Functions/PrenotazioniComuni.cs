// Stand-in for the backend's functions: what my bookings share with the booking pages (issue 6 has the same functions
// in Prenotazioni.cs and DatiCliente.cs: this file goes when the two meet).
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class PrenotazioniComuni
    {
        /// <summary>{id}: the salon's settings the booking pages read (order of the steps, flags, rating …), or "".</summary>
        public static object LeggiImpostazioniPrenotazione(State s, Richiesta r) => (object)s.Salone(r.Int("id"))?.Impostazioni ?? "";

        /// <summary>{id_barbiere}: the salon's stations, in their order.</summary>
        public static object ListaPostazioni(State s, Richiesta r) =>
            (object)s.Salone(r.Int("id_barbiere"))?.Postazioni.OrderBy(p => p.NProg)
                .Select(p => new { p.ID, p.Descrizione, p.Colore, p.NProg, p.NonVisualizzareInAgenda }).ToList() ?? new object[0];

        /// <summary>{id_cliente}: "True" unless the customer is unknown or blocked by the salon.</summary>
        public static object PossoPrenotare(State s, Richiesta r) => s.Cliente(r.Int("id_cliente")) is Cliente c && !c.Bloccato ? "True" : "False";
    }
}
