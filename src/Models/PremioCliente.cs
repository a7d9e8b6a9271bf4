using System;

namespace ObneLin.Models
{
    /// <summary>
    /// A prize the customer has earned, on the day its points were reached; Consegnato once the
    /// salon has handed it over.
    /// </summary>
    public class PremioCliente
    {
        public int ID { get; set; }
        public DateTime Data { get; set; }
        public int ID_Premio { get; set; }
        public string DescrizionePremio { get; set; }
        public int NPunti { get; set; }
        public bool Consegnato { get; set; }
    }
}
