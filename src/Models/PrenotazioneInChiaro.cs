using System;

namespace ObneLin.Models
{
    /// <summary>
    /// A booking as the customer reads it: the names of its services and station instead of their
    /// ids. ID_Pacchetto is the package the booking belongs to (0 = none); Locked means it can no
    /// longer be cancelled from the app.
    /// </summary>
    public class PrenotazioneInChiaro
    {
        public int ID { get; set; }

        public int ID_Pacchetto { get; set; }

        public DateTimeOffset DataOra { get; set; }

        public DateTimeOffset DataOraFine { get; set; }

        public string Prestazione { get; set; }

        public string Postazione { get; set; }

        public string Note { get; set; }

        public string Immagine { get; set; }

        public bool Locked { get; set; }
    }
}
