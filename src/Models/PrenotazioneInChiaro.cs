using System;

namespace ObneLin.Models
{
    /// <summary>
    /// A booking as the customer sees it, as ListaPrenotazioni and ProssimaPrenotazioneCliente
    /// return it. DataOra is a DateTimeOffset because the list's date converters unbox one.
    /// </summary>
    public class PrenotazioneInChiaro
    {
        public int ID { get; set; }

        /// <summary>
        /// The package the booking belongs to; 0 when it is a single booking.
        /// </summary>
        public int ID_Pacchetto { get; set; }

        public DateTimeOffset DataOra { get; set; }

        public DateTimeOffset DataOraFine { get; set; }

        public string Prestazione { get; set; }

        public string Postazione { get; set; }

        public string Note { get; set; }

        public string Immagine { get; set; }

        /// <summary>
        /// True when the customer may no longer cancel the booking.
        /// </summary>
        public bool Locked { get; set; }
    }
}
