// Stand-in for the backend's functions: the loyalty points, the salon's prizes and the prizes its customers earned.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Premi
    {
        /// <summary>{id_cliente}: the customer's points now (see Conta), as text; "" for an unknown customer.</summary>
        public static object LeggiPuntiCliente(State s, Richiesta r)
        {
            var cliente = s.Cliente(r.Int("id_cliente"));
            return cliente == null ? "" : Conta(s, cliente).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>{id_barbiere | id_cliente}: the salon's prizes {ID, Descrizione, NPunti, Colore}, fewest points first.</summary>
        public static object ListaPremi(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id_barbiere")) ?? s.SaloneDelCliente(r.Int("id_cliente"));
            return salone == null ? new List<Premio>() : salone.Premi.OrderBy(p => p.NPunti).ToList();
        }

        /// <summary>{id_cliente}: the prizes the customer earned (see Conta), newest first, as the app's PremioCliente
        /// {ID, Data, ID_Premio, DescrizionePremio, NPunti, Consegnato}.</summary>
        public static object ListaPremiCliente(State s, Richiesta r)
        {
            var cliente = s.Cliente(r.Int("id_cliente"));
            if (cliente == null)
                return new object[0];
            Conta(s, cliente);
            var premi = s.Salone(cliente.ID_Barbiere)?.Premi ?? new List<Premio>();
            return s.PremiClienti.Where(p => p.ID_Cliente == cliente.ID)
                .OrderByDescending(p => p.Data).ThenByDescending(p => p.ID)
                .Select(p => new
                {
                    p.ID, p.Data, p.ID_Premio,
                    DescrizionePremio = premi.FirstOrDefault(x => x.ID == p.ID_Premio)?.Descrizione ?? "",
                    NPunti = premi.FirstOrDefault(x => x.ID == p.ID_Premio)?.NPunti ?? 0,
                    p.Consegnato
                })
                .ToList();
        }

        /// <summary>The salon's rule: each booking done (started, not cancelled) gives PuntiPerEuro points for each whole
        /// euro of its price. Going through the bookings in time order, a prize is earned on the booking whose points reach
        /// it, the prizes in order of points; the one with the most closes the card, and the points past it start the next
        /// card. A prize earned that the state does not hold yet is added to it, not handed over. Gives the points of the
        /// card in progress.</summary>
        static int Conta(State s, Cliente cliente)
        {
            var salone = s.Salone(cliente.ID_Barbiere);
            var premi = salone.Premi.OrderBy(p => p.NPunti).ToList();
            var fatte = s.Prenotazioni
                .Where(p => p.ID_Cliente == cliente.ID && p.Stato != "C" && p.DataOra <= DateTime.Now)
                .OrderBy(p => p.DataOra).ThenBy(p => p.ID);
            var guadagnati = new List<PremioCliente>();
            int punti = 0, raggiunti = 0;
            foreach (var prenotazione in fatte)
            {
                punti += (int)Math.Floor(prenotazione.Prezzo) * salone.PuntiPerEuro;
                while (raggiunti < premi.Count && punti >= premi[raggiunti].NPunti)
                {
                    guadagnati.Add(new PremioCliente { ID_Cliente = cliente.ID, ID_Premio = premi[raggiunti].ID, Data = prenotazione.DataOra });
                    if (++raggiunti == premi.Count)
                    {
                        punti -= premi[raggiunti - 1].NPunti;
                        raggiunti = 0;
                    }
                }
            }
            // The state holds the prizes earned before, in the same order: only the ones past them are new.
            int giaTenuti = s.PremiClienti.Count(p => p.ID_Cliente == cliente.ID);
            foreach (var nuovo in guadagnati.Skip(giaTenuti))
            {
                nuovo.ID = State.NuovoId(s.PremiClienti, p => p.ID);
                s.PremiClienti.Add(nuovo);
            }
            return punti;
        }
    }
}
