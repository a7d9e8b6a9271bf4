using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ObneLin.Helpers
{
    /// <summary>
    /// What the pages of "my bookings" (GestionePrenotazioni, DettaglioPrenotazione,
    /// RatingPrenotazione) read about the salon; what they share with the booking pages is in
    /// LeggiInformazioniMancanti.Prenotazioni.Comuni.cs.
    /// </summary>
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// The one setting of the salon the list of bookings reads.
        /// </summary>
        private sealed class ImpostazioniMiePrenotazioni
        {
            public bool ClienteVedeStorico { get; set; }
        }

        /// <summary>
        /// True when the salon lets its customers see their past bookings; false when it cannot be read.
        /// </summary>
        public static async Task<bool> LeggiClienteVedeStorico()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functionapp.example/api/LeggiImpostazioniPrenotazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));

                    var request = new Dictionary<string, string> { { "id", App.ID_Barbiere.ToString() } };
                    var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                    var risposta = await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ImpostazioniMiePrenotazioni>(risposta)?.ClienteVedeStorico == true;
                }
            }
            catch (Exception)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiInformazioniMancanti | LeggiClienteVedeStorico | KO");
                return false;
            }
        }
    }
}
