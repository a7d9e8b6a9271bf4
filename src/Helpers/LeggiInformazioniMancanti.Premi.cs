using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObneLin.Models;

namespace ObneLin.Helpers
{
    /// <summary>
    /// What the prize pages read from the backend: the customer's points, the salon's prizes and
    /// the prizes the customer has earned. Nothing is kept in the cache, as the points change with
    /// every booking.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        #region "Premi"

        /// <summary>
        /// The points the customer has now, as the backend counts them from the bookings; -1 when
        /// the call fails.
        /// </summary>
        public static async Task<int> LeggiPuntiCliente()
        {
            var risultato = await ChiamaFunzione("LeggiPuntiCliente", new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } });
            return int.TryParse(risultato, out int punti) ? punti : -1;
        }

        /// <summary>
        /// The salon's prizes, fewest points first; null when the call fails.
        /// </summary>
        public static async Task<ObservableCollection<Premio>> LeggiPremi()
        {
            var risultato = await ChiamaFunzione("ListaPremi", new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() } });
            return string.IsNullOrEmpty(risultato) ? null : JsonConvert.DeserializeObject<ObservableCollection<Premio>>(risultato);
        }

        /// <summary>
        /// The prizes the customer has earned, newest first, each with whether it was handed over;
        /// null when the call fails. The home page shows its popup while one is not handed over.
        /// </summary>
        public static async Task<ObservableCollection<PremioCliente>> LeggiPremiCliente()
        {
            var risultato = await ChiamaFunzione("ListaPremiCliente", new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } });
            return string.IsNullOrEmpty(risultato) ? null : JsonConvert.DeserializeObject<ObservableCollection<PremioCliente>>(risultato);
        }

        #endregion
    }
}
