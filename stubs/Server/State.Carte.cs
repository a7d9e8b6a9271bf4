// Stand-in for the backend's database: what subscriptions and gift cards have used, counted from the bookings.
using System.Collections.Generic;
using System.Linq;

namespace ObneLin.Server.Data
{
    public partial class State
    {
        /// <summary>The active bookings each card of a customer pays for, by card ID, in date order. A booking
        /// linked to a card (ID_AbbonamentoGiftCard) is that card's; any other booking of a service the customer
        /// holds a card for uses the oldest such card, bought by the booking's date, that has uses left.</summary>
        public Dictionary<int, List<Prenotazione>> UsiDelleCarte(int idCliente)
        {
            var usi = AbbonamentiGiftCard.Where(c => c.ID_Cliente == idCliente).ToDictionary(c => c.ID, c => new List<Prenotazione>());
            var attive = Prenotazioni.Where(p => p.ID_Cliente == idCliente && p.Stato != "C").OrderBy(p => p.DataOra).ThenBy(p => p.ID).ToList();
            foreach (var p in attive.Where(p => usi.ContainsKey(p.ID_AbbonamentoGiftCard)))
                usi[p.ID_AbbonamentoGiftCard].Add(p);
            foreach (var p in attive.Where(p => p.ID_AbbonamentoGiftCard == 0))
            {
                var carta = CartaCheLaPaga(p, usi);
                if (carta != null)
                    usi[carta.ID].Add(p);
            }
            foreach (var lista in usi.Values)
                lista.Sort((a, b) => a.DataOra.CompareTo(b.DataOra));
            return usi;
        }

        /// <summary>The card that pays a booking not linked to one: the customer's oldest card for one of its services, bought
        /// by the booking's date, with uses left beside those counted in usi (UsiDelleCarte).</summary>
        public AbbonamentoGiftCard CartaCheLaPaga(Prenotazione p, Dictionary<int, List<Prenotazione>> usi) =>
            AbbonamentiGiftCard.Where(c => c.ID_Cliente == p.ID_Cliente).OrderBy(c => c.DataOra).ThenBy(c => c.ID)
                .FirstOrDefault(c => p.Prestazioni.Contains(c.ID_Prestazione) && c.DataOra <= p.DataOra && usi[c.ID].Count < c.Quantita);
    }
}
