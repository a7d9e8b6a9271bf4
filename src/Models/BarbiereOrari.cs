/*
 * Holds weekly opening hours as 28 strings, a start and an end for the morning and the afternoon
 * of each of the seven days, plus an OrarioUnico flag.
 */
namespace ObneLin.Models
{
    public class BarbiereOrari
    {
        public int ID { get; set; }


        /* Orari di apertura */
        public string LunMattinaInizio { get; set; }
        /// <summary>
        /// The times are plain strings with no format enforced here; null or empty values are kept,
        /// and turning them into TimeSpan values such as Giorno's is left to the caller.
        /// </summary>
        public string LunMattinaFine { get; set; }
        public string LunPomeriggioInizio { get; set; }
        public string LunPomeriggioFine { get; set; }
        public string MarMattinaInizio { get; set; }
        public string MarMattinaFine { get; set; }
        public string MarPomeriggioInizio { get; set; }
        public string MarPomeriggioFine { get; set; }
        public string MerMattinaInizio { get; set; }
        public string MerMattinaFine { get; set; }
        public string MerPomeriggioInizio { get; set; }
        public string MerPomeriggioFine { get; set; }
        public string GioMattinaInizio { get; set; }
        public string GioMattinaFine { get; set; }
        public string GioPomeriggioInizio { get; set; }
        public string GioPomeriggioFine { get; set; }
        public string VenMattinaInizio { get; set; }
        public string VenMattinaFine { get; set; }
        public string VenPomeriggioInizio { get; set; }
        public string VenPomeriggioFine { get; set; }
        public string SabMattinaInizio { get; set; }
        public string SabMattinaFine { get; set; }
        public string SabPomeriggioInizio { get; set; }
        public string SabPomeriggioFine { get; set; }
        public string DomMattinaInizio { get; set; }
        public string DomMattinaFine { get; set; }
        public string DomPomeriggioInizio { get; set; }
        public string DomPomeriggioFine { get; set; }

        /// <summary>
        /// Nothing here clears or ignores the afternoon fields when this flag is set; callers
        /// decide how it affects the hours above.
        /// </summary>
        public bool OrarioUnico { get; set; }
    }
}
