using System.Threading.Tasks;

namespace ObneLin.Helpers
{
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// The salon's booking order: "" or COCHQUOR service, station, date, time; CHCOQUOR station
        /// first; COQUCHOR date before station; COQU, COQU2, COQU4 the other day and time pages.
        /// </summary>
        public static async Task<string> LeggiOrdinePrenotazione()
        {
            return await LeggiImpostazioneBarbiere("LeggiOrdinePrenotazione");
        }
    }
}
