// Stand-in for the backend's functions: the salon's booking order.
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class OrdinePrenotazione
    {
        /// <summary>{id}: the order of the salon's booking pages ("", COCHQUOR, CHCOQUOR, COQU, COQU2, COQU4, COQUCHOR); "" for an unknown salon.</summary>
        public static object LeggiOrdinePrenotazione(State s, Richiesta r) => s.Salone(r.Int("id"))?.Impostazioni.OrdinePrenotazione ?? "";
    }
}
