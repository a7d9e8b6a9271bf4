namespace ObneLin.Models
{
    /// <summary>
    /// Links a booking to the event written for it in the phone's calendar, kept in the cache
    /// under the booking's ID so a cancellation can delete the event.
    /// </summary>
    public class PrenotazioneInCalendario
    {
        public string NomeCalendario { get; set; }

        public string ID_PrenotazioneInCalendario { get; set; }

        public int ID_Prenotazione { get; set; }
    }
}
