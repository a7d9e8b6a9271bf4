using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObneLin.Helpers
{
    /// <summary>
    /// What the station × day booking pages (PrenotaQuando, PrenotaQuando2, PrenotaQuando4) read.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// True when the salon is open and bookable that day (it has slots, free or booked): a day
        /// without a free time then offers "Se si libera"; false means nothing is available.
        /// </summary>
        public static async Task<bool> ContaDisponibilita(DateTime giorno)
        {
            var risultato = await ChiamaFunzione("ContaDisponibilita", new Dictionary<string, string>
            {
                { "id", App.ID_Barbiere.ToString() },
                { "iniziogiorno", giorno.Day.ToString() },
                { "iniziomese", giorno.Month.ToString() },
                { "inizioanno", giorno.Year.ToString() },
                { "id_postazione", "0" }
            });
            return int.TryParse(risultato, out int nDisponibilita) && nDisponibilita > 0;
        }
    }
}
