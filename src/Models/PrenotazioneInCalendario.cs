namespace ObneLin.Models
{
    /// <summary>
    /// The calendar event made for a booking, kept in the cache under the booking's ID so that a
    /// cancellation can delete the event again.
    /// </summary>
    public class PrenotazioneInCalendario
    {
        public string NomeCalendario { get; set; }
        public string ID_PrenotazioneInCalendario { get; set; }
        public int ID_Prenotazione { get; set; }
    }
}
