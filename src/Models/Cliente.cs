/*
 * Holds a client's profile values as plain properties; Rating is an unbounded int and nothing ties
 * Bloccato or VisualizzaNCellulare to other fields.
 */
namespace ObneLin.Models
{
    public class Cliente
    {
        public int ID { get; set; }

        public string Descrizione { get; set; }

        public bool Bloccato { get; set; }

        public int Rating { get; set; }

        public string GUID { get; set; }

        public string NCellulare { get; set; }

        public string Foto { get; set; }

        public string Colore { get; set; }

        public bool VisualizzaNCellulare { get; set; }



    }
}
