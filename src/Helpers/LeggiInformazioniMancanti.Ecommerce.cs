using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObneLin.Models;
using Polly;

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
                string risultato = await Policy
                    .Handle<System.Net.WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (var client = new HttpClient())
                        {
                            var url = "https://functions.example/api/LeggiDatiEcommerceBarbiere";
                            client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));

                            var items = new Dictionary<string, string> { { "id_barbiere", idBarbiere.ToString() } };
                            var content = new StringContent(JsonConvert.SerializeObject(items), Encoding.UTF8, "application/json");
                            return await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();
                        }
                    });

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
