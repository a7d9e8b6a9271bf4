using System;

namespace ObneLin.Models
{
    /// <summary>
    /// A booking paid with a subscription or a gift card. ImportoStringa is display text, set by
    /// the list from Importo.
    /// </summary>
    public class PrenotazioniAssociateAbbonamentoGiftCard
    {
        public int ID { get; set; }

        public DateTime DataOra { get; set; }

        public string Descrizione { get; set; }

        public decimal Importo { get; set; }

        public string ImportoStringa { get; set; }
    }
}
