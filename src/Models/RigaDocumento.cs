namespace ObneLin.Models
{
    /// <summary>
    /// A row of an order as LeggiRigheDocumento returns it. IvaAssoluta is the row's price, VAT
    /// included, shown as currency after "Prezzo:".
    /// </summary>
    public class RigaDocumento
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public int Quantita { get; set; }
        public decimal IvaAssoluta { get; set; }
    }
}
