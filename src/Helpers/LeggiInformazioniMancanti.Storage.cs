using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Newtonsoft.Json;

namespace ObneLin.Helpers
{
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// Asks the backend for a SAS address of the salon's photo container with the given
        /// permissions ("R" = read) and keeps it in App.StorageConnection. On failure the previous
        /// value stays, null at first, so the callers show no photos.
        /// </summary>
        public static async Task ChiediSAS(string permessi)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiInformazioniMancanti | ChiediSAS");
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functions.example/api/ChiediSAS";
                    client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));
                    var dati = new Dictionary<string, string>
                    {
                        { "id_barbiere", App.ID_Barbiere.ToString() },
                        { "permessi", permessi }
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(dati), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    string risultato = await response.Content.ReadAsStringAsync();
                    if (risultato.StartsWith("https://"))
                    {
                        App.StorageConnection = risultato;
                    }
                }
            }
            catch (Exception)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiInformazioniMancanti | ChiediSAS | KO");
            }
        }

        /// <summary>
        /// True when the salon keeps its photos in a folder named after its GUID ("GUID/Foto-00.jpg"),
        /// false when the GUID prefixes the name ("GUID-Foto-00.jpg"). Cached for 7 days; on failure
        /// false, not cached.
        /// </summary>
        public static async Task<bool> LeggiBlobPerGuid()
        {
            string cachekey = "LeggiBlobPerGuid|" + App.ID_Barbiere.ToString();
            if (Barrel.Current.Exists(cachekey) && (!Barrel.Current.IsExpired(cachekey) || !NetworkCheck.IsInternet()))
            {
                return Barrel.Current.Get<string>(cachekey) == "True";
            }

            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functions.example/api/LeggiBarbiereBlobPerGuid";
                    client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));
                    var dati = new Dictionary<string, string> { { "id", App.ID_Barbiere.ToString() } };
                    var content = new StringContent(JsonConvert.SerializeObject(dati), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiInformazioniMancanti | LeggiBlobPerGuid | KO");
                return false;
            }

            if (risultato == "True" || risultato == "False")
            {
                Barrel.Current.Add(cachekey, risultato, TimeSpan.FromDays(7));
            }
            return risultato == "True";
        }
    }
}
