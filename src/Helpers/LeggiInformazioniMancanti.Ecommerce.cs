using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using ObneLin.Models;

namespace ObneLin.Helpers
{
    public static partial class LeggiInformazioniMancanti
    {
        #region E-commerce

        /// <summary>
        /// The shop settings of the customer's salon (shipping, free-shipping threshold, payment
        /// and pick-up options); null when they can't be read.
        /// </summary>
        public static async Task<BarbiereImpostazioni> LeggiDatiEcommerceBarbiere1()
        {
            return (await LeggiDatiEcommerceBarbiere(App.ID_Barbiere))?.ToObject<BarbiereImpostazioni>();
        }

        /// <summary>
        /// Whether the salon sells online; false also when the settings can't be read.
        /// </summary>
        public static async Task<bool> LeggiEcommerceBarbiere(int idBarbiere)
        {
            return (await LeggiDatiEcommerceBarbiere(idBarbiere))?.Value<bool>("Ecommerce") == true;
        }

        /// <summary>
        /// Whether the salon takes electronic payments for the goods.
        /// </summary>
        public static async Task<bool> LeggiPayPalBarbiere(int idBarbiere)
        {
            return (await LeggiDatiEcommerceBarbiere(idBarbiere))?.Value<bool>("PayPal") == true;
        }

        /// <summary>
        /// Whether the goods can be collected in the salon.
        /// </summary>
        public static async Task<bool> LeggiRitiroInNegozioBarbiere(int idBarbiere)
        {
            return (await LeggiDatiEcommerceBarbiere(idBarbiere))?.Value<bool>("RitiroInNegozio") == true;
        }

        /// <summary>
        /// Asks LeggiDatiEcommerceBarbiere {id_barbiere} for the salon's settings, retrying as the
        /// other calls do; null when the call fails or the answer is not a JSON object.
        /// </summary>
        private static async Task<JObject> LeggiDatiEcommerceBarbiere(int idBarbiere)
        {
            Analytics.TrackEvent("LeggiInformazioniMancanti | LeggiDatiEcommerceBarbiere");

            try
            {
                string risultato = await ChiamaFunzione("LeggiDatiEcommerceBarbiere", new Dictionary<string, string> { { "id_barbiere", idBarbiere.ToString() } }, riprova: true);
                return JObject.Parse(risultato);
            }
            catch (Exception)
            {
                Analytics.TrackEvent("LeggiInformazioniMancanti | LeggiDatiEcommerceBarbiere | KO");
                return null;
            }
        }

        #endregion
    }
}
