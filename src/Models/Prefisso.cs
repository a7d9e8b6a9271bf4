namespace ObneLin.Models
{
    /// <summary>
    /// A country's phone prefix, e.g. Italia "+39", with the image of its flag.
    /// </summary>
    public class Prefisso
    {
        public string Nazione { get; set; }
        public string Valore { get; set; }
        public string FlagImg { get; set; }
    }
}
