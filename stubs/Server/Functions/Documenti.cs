// Stand-in for the backend's functions: the customer's documents (orders) and the salon's e-commerce flag.
using System;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Documenti
    {
        /// <summary>{id_cliente, id_tipodocumento, inizio/fine giorno mese anno}: the customer's documents of that type dated
        /// from the start to the end day (midnight), newest first, one row per document with its total.</summary>
        public static object ListaDocumenti(State s, Richiesta r)
        {
            var inizio = Richiesta.Data(r["inizioanno"], r["iniziomese"], r["iniziogiorno"]).Value;
            var fine = Richiesta.Data(r["fineanno"], r["finemese"], r["finegiorno"]).Value;
            var cliente = s.Cliente(r.Int("id_cliente"));
            return s.Documenti
                .Where(d => d.ID_Cliente == r.Int("id_cliente") && d.ID_TipoDocumento == r.Int("id_tipodocumento") && d.Data >= inizio && d.Data <= fine)
                .OrderByDescending(d => d.Data)
                .Select(d => new
                {
                    d.ID,
                    d.Data,
                    d.TipoDocumento,
                    Cliente = cliente?.Descrizione,
                    d.Colore,
                    ID_TipoDOcumento = d.ID_TipoDocumento,
                    TotaleDocumento = d.Righe.Sum(riga => riga.Importo) + d.SpeseTrasporto
                }).ToList();
        }

        /// <summary>{id}: the rows of a document (whole quantities, as the app's document models hold them); IvaAssoluta is
        /// the row's price, VAT included, which the page shows after "Prezzo:".</summary>
        public static object LeggiRigheDocumento(State s, Richiesta r)
        {
            var documento = s.Documenti.FirstOrDefault(d => d.ID == r.Int("id"));
            return (documento?.Righe ?? new System.Collections.Generic.List<RigaDocumento>()).Select(riga => new
            {
                riga.Codice,
                riga.Descrizione,
                Quantita = (int)riga.Quantita,
                riga.Prezzo,
                riga.Sconto,
                riga.Importo,
                IvaAssoluta = riga.Prezzo
            }).ToList();
        }
    }
}
