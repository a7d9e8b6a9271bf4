/*
 * Defines two data holders: ArticoloVerificato pairs an item ID with an availability flag, and
 * ClienteFatturazione carries billing details plus a separate destination address.
 */
namespace ObneLin.Models
{
    public class ArticoloVerificato
    {
        public int ID { get; set; }
        public bool Disponibile { get; set; }
    }
    
    public class ClienteFatturazione
    {
        public int ID { get; set; }

        public string Cognome { get; set; }

        public string Nome { get; set; }

        public string Indirizzo { get; set; }

        public string Comune { get; set; }

        public string CAP { get; set; }

        public string Provincia { get; set; }

        public string CodiceFiscale { get; set; }

        public string email { get; set; }

        /// <summary>
        /// The destination fields are independent of the billing ones; nothing here copies the
        /// billing address into them or clears them when RitiroInNegozio is set.
        /// </summary>
        public string Destinatario { get; set; }

        public string DestinatarioIndirizzo { get; set; }

        public string DestinatarioComune { get; set; }

        public string DestinatarioCAP { get; set; }

        public string DestinatarioProvincia { get; set; }

        public bool RitiroInNegozio { get; set; }

        public string NCellulare { get; set; }
    }
}
