/*
 * Carries one client record as plain settable properties; each holds whatever the caller assigns.
 */
using System;

namespace ObneLin.Models
{
    public class AbbonamentiGiftCardCliente
    {
        public int ID { get; set; }

        public int ID_Cliente { get; set; }
        public string NominativoCliente { get; set; }


        public string DescrizionePrestazione { get; set; }

        public int ID_Barbiere { get; set; }

        public int ID_Prestazione { get; set; }

        public int Quantita { get; set; }

        public decimal Importo { get; set; }

        /// <summary>
        /// The string forms sit beside their decimal counterparts and nothing here keeps them in
        /// step; changing Importo or ImportoConsumato leaves these strings as they were.
        /// </summary>
        public string ImportoTotaleStringa { get; set; }

        public DateTime DataOra { get; set; }

        public string Tipo { get; set; }


        public decimal ImportoConsumato { get; set; }

        public string ImportoConsumatoStringa { get; set; }

        public int QuantitaConsumata { get; set; }
    }
}
