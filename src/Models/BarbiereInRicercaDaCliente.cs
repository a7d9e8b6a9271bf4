/*
 * Describes one shop as shown in a client's search results, with location, distance, links and
 * display flags; the debugger labels it by Descrizione.
 */
namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class BarbiereInRicercaDaCliente
    {
        public int ID { get; set; }

        public string Descrizione { get; set; }

        public string Indirizzo { get; set; }

        public bool InAttesa { get; set; }

        public bool Registrato { get; set; }

        public bool Listino { get; set; }

        public int ID_Cliente { get; set; }

        public string GUID { get; set; }

        public string Logo { get; set; }

        /// <summary>
        /// Coordinates are double and Distanza is float, so values taken from
        /// BarbiereImpostazioni's decimal coordinates need an explicit conversion before they land
        /// here.
        /// </summary>
        public double Latitudine { get; set; }

        public double Longitudine { get; set; }

        public float Distanza { get; set; }

        public string PayPalID { get; set; }

        public string Facebook { get; set; }

        public string Instagram { get; set; }

        public bool IsVisibleLogo { get; set; }

        public string Colore { get; set; }


        public bool AppPersonalizzata { get; set; }
    }
}
