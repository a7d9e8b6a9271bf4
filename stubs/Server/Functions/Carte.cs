// Stand-in for the backend's functions: the customer's subscriptions and gift cards, and the bookings they pay for.
using System.Collections.Generic;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Carte
    {
        /// <summary>{id_barbiere, id_cliente} → the customer's gift cards (Tipo "G") with what they have used.</summary>
        public static object ListaGiftCards(State s, Richiesta r) => CarteDelCliente(s, r, "G");

        /// <summary>{id_barbiere, id_cliente} → the customer's subscriptions (Tipo "A") with what they have used.</summary>
        public static object ListaAbbonamenti(State s, Richiesta r) => CarteDelCliente(s, r, "A");

        /// <summary>{id} → the bookings the card pays for: ID, DataOra, Descrizione (the services), Importo.</summary>
        public static object ListaPrenotazioniGiftCardAbbonamento(State s, Richiesta r)
        {
            var carta = s.AbbonamentiGiftCard.FirstOrDefault(c => c.ID == r.Int("id"));
            if (carta == null)
                return new List<object>();
            var salone = s.SaloneDelCliente(carta.ID_Cliente);
            return s.UsiDelleCarte(carta.ID_Cliente)[carta.ID].Select(p => new
            {
                p.ID,
                p.DataOra,
                Descrizione = string.Join(", ", p.Prestazioni.Select(id => NomePrestazione(salone, id))),
                Importo = p.Prezzo
            }).ToList();
        }

        static object CarteDelCliente(State s, Richiesta r, string tipo)
        {
            var cliente = s.Cliente(r.Int("id_cliente"));
            if (cliente == null || cliente.ID_Barbiere != r.Int("id_barbiere"))
                return new List<object>();
            var salone = s.Salone(cliente.ID_Barbiere);
            var usi = s.UsiDelleCarte(cliente.ID);
            return s.AbbonamentiGiftCard.Where(c => c.ID_Cliente == cliente.ID && c.Tipo == tipo).Select(c => new
            {
                c.ID,
                c.ID_Cliente,
                NominativoCliente = cliente.Descrizione ?? "",
                DescrizionePrestazione = NomePrestazione(salone, c.ID_Prestazione),
                cliente.ID_Barbiere,
                c.ID_Prestazione,
                c.Quantita,
                c.Importo,
                c.DataOra,
                c.Tipo,
                ImportoConsumato = usi[c.ID].Sum(p => p.Prezzo),
                QuantitaConsumata = usi[c.ID].Count
            }).ToList();
        }

        static string NomePrestazione(Salone salone, int id) =>
            salone?.Prestazioni.FirstOrDefault(p => p.ID == id)?.Descrizione ?? "";
    }
}
