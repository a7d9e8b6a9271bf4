namespace ObneLin.Models
{
    /// <summary>
    /// A prize of the salon's catalogue: it is earned when the points reach NPunti.
    /// </summary>
    public class Premio
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public int NPunti { get; set; }
        public string Colore { get; set; }
    }
}
