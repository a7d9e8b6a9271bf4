namespace ObneLin.Models
{
    /// <summary>
    /// A group of the price list (e.g. "Capelli"), shown as a filter chip in NProg order.
    /// </summary>
    public class GruppoPrestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public int NProg { get; set; }
    }
}
