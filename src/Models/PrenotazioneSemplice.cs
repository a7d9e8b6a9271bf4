using System;

namespace ObneLin.Models
{
    /// <summary>
    /// A booking as CreaPrenotazionePeriodica returns it: its ID and when it starts.
    /// </summary>
    public class PrenotazioneSemplice
    {
        public int ID { get; set; }

        public DateTime DataOra { get; set; }
    }
}
