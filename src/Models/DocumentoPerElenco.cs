/*
 * Combines document header fields and one row's fields in a single list entry. Importo and
 * TotaleDocumento are stored values, not computed here from Quantita, Prezzo or Sconto, and Sconto
 * is an int.
 */
using System;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{TipoDocumento, nq}")]
    public class DocumentoPerElenco
    {
        public int ID { get; set; }
        public DateTime Data { get; set; }

        public string TipoDocumento { get; set; }

        public string Cliente { get; set; }

        public string Fornitore { get; set; }

        public string Colore { get; set; }

        //Riga Documento
        public int ID_Articolo { get; set; }
        public string Descrizione { get; set; }

        public int Quantita { get; set; }

        public decimal Prezzo { get; set; }

        public int Sconto { get; set; }

        public decimal Importo { get; set; }

        public int ID_TipoDOcumento { get; set; }

        public decimal TotaleDocumento { get; set; }
    }
}
