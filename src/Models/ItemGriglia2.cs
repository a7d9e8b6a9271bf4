namespace ObneLin.Models
{
    /// <summary>
    /// The JSON text of a message on the salon's live channel; TipologiaItem "NP" is a new booking,
    /// "CP" a cancelled one.
    /// </summary>
    public class ItemGriglia2
    {
        public string TipologiaItem { get; set; }
    }
}
