// Stand-in for the backend's functions: the waiting list ("if a slot frees up") and the cancellation that frees slots.
using System;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class ListaAttesa
    {
        /// <summary>{id_cliente, id_prestazione, id_disponibilita "a|b"}: records the customer's wish to be told when one
        /// of those slots frees up → "OK|id"; unknown customer, service or slots → "KO".</summary>
        public static object RegistraSeSiLibera(State s, Richiesta r)
        {
            var cliente = s.Cliente(r.Int("id_cliente"));
            var salone = cliente == null ? null : s.Salone(cliente.ID_Barbiere);
            var slot = Richiesta.Ids(r["id_disponibilita"]).Where(id => s.Disponibilita.Any(d => d.ID == id)).Distinct().ToList();
            if (salone == null || slot.Count == 0 || salone.Prestazioni.All(p => p.ID != r.Int("id_prestazione")))
                return "KO";
            var richiesta = new RichiestaSeSiLibera
            {
                ID = State.NuovoId(s.RichiesteSeSiLibera, x => x.ID),
                ID_Cliente = cliente.ID,
                ID_Prestazione = r.Int("id_prestazione"),
                ID_Disponibilita = slot,
                CreataIl = DateTime.Now
            };
            s.RichiesteSeSiLibera.Add(richiesta);
            return "OK|" + richiesta.ID;
        }
    }
}
